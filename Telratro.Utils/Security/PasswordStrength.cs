namespace Telratro.Utils.Security
{
    /// <summary>
    /// How strong a password is, in increasing order. The screens name the middle levels
    /// differently (Low/Medium and Weak/Average), so each pair shares a value.
    /// </summary>
    public enum PasswordStrength
    {
        None = 0,
        Low = 1,
        Weak = Low,
        Medium = 2,
        Average = Medium,
        Strong = 3
    }
}
