namespace Telratro.Utils.Security
{
    /// <summary>
    /// The outcome of <see cref="PasswordValidatorBase.Validate"/>.
    /// </summary>
    public class PasswordValidationResult
    {
        public PasswordValidationResult(bool isValid, PasswordStrength strength, string error)
        {
            IsValid = isValid;
            Strength = strength;
            Error = error;
        }

        /// <summary>
        /// Tells whether the password meets the policy.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// The strength the validator gave.
        /// </summary>
        public PasswordStrength Strength { get; }

        /// <summary>
        /// The reasons the password fails the policy; empty or null when it meets it.
        /// </summary>
        public string Error { get; }
    }
}
