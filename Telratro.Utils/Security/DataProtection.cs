using System;
using System.Security.Cryptography;
using System.Text;

namespace Telratro.Utils.Security
{
    /// <summary>
    /// Protects secrets kept in the settings file with DPAPI, in the current user's scope.
    /// </summary>
    public static class DataProtection
    {
        /// <summary>
        /// Protects a text and returns the protected bytes as base64; null stays null.
        /// </summary>
        public static string Protect(string text)
        {
            if (text == null) return null;
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses <see cref="Protect"/>; null stays null.
        /// </summary>
        public static string Unprotect(string protectedText)
        {
            if (protectedText == null) return null;
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
