using System.Collections.Generic;

namespace Telratro.Utils.Security
{
    /// <summary>
    /// Base of the password policies: a subclass rates a password, and <see cref="Validate"/>
    /// turns the rating into a result.
    /// </summary>
    public abstract class PasswordValidatorBase
    {
        /// <summary>
        /// Rates <paramref name="password"/> and tells whether it meets the policy.
        /// </summary>
        public PasswordValidationResult Validate(string password)
        {
            PasswordStrength strength;
            string error;
            bool isValid = GetPasswordStrength(password, out strength, out error);
            return new PasswordValidationResult(isValid, strength, error);
        }

        /// <summary>
        /// Gives the strength of the password and the policy messages it fails; returns whether
        /// it is accepted.
        /// </summary>
        protected abstract bool GetPasswordStrength(string password, out PasswordStrength strength, out string error);

        /// <summary>
        /// Counts the characters of each <see cref="CharCategory"/>; every category has an entry,
        /// 0 when absent.
        /// </summary>
        protected IDictionary<CharCategory, int> GetCharCategoryStats(string password)
        {
            var stats = new Dictionary<CharCategory, int>();
            foreach (CharCategory category in System.Enum.GetValues(typeof(CharCategory)))
            {
                stats[category] = 0;
            }

            foreach (var c in password ?? string.Empty)
            {
                stats[GetCategory(c)]++;
            }
            return stats;
        }

        private static CharCategory GetCategory(char c)
        {
            if (c >= 'a' && c <= 'z')
            {
                return CharCategory.LowCase;
            }
            if (c >= 'A' && c <= 'Z')
            {
                return CharCategory.UpCase;
            }
            if (char.IsDigit(c))
            {
                return CharCategory.Digit;
            }
            if (char.IsLetter(c))
            {
                return CharCategory.Accentuated;
            }
            return CharCategory.Special;
        }
    }
}
