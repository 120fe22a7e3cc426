/*
 * Names of HTTP headers used by the REST client. Standard ones such as Content-Disposition and
 * Accept-Language sit alongside custom X- headers.
 */
namespace Telratro.Communication
{
    internal static class RestHeaders
    {
        #region PUBLIC CONSTANTS

        public const string ErrorCode = "X-Error-Code";
        public const string DeviceId = "X-DeviceId";
        public const string ModificationDate = "X-Modification-Date";
        public const string ContentDisposition = "Content-Disposition";
        public const string AcceptLanguage = "Accept-Language";
        /// <summary>
        /// The login attempt count and its maximum are carried as two separate headers.
        /// </summary>
        public const string LoginAttempts = "X-Login-Attempts";
        public const string LoginMaxAttempts = "X-Login-Max-Attempts";

        #endregion
    }
}
