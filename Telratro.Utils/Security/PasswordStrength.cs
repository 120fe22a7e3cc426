namespace Telratro.Utils.Security
{
    /// <summary>
    /// How strong a password is, in increasing order.
    /// </summary>
    public enum PasswordStrength
    {
        None = 0,
        Low = 1,
        Medium = 2,
        Strong = 3
    }
}
