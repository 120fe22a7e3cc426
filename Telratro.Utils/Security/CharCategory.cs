namespace Telratro.Utils.Security
{
    /// <summary>
    /// The kinds of characters a password is made of.
    /// </summary>
    public enum CharCategory
    {
        /// <summary>a to z</summary>
        LowCase,
        /// <summary>A to Z</summary>
        UpCase,
        /// <summary>Decimal digits</summary>
        Digit,
        /// <summary>Letters outside a-z and A-Z, such as é or ß</summary>
        Accentuated,
        /// <summary>Anything else: punctuation, symbols, spaces</summary>
        Special
    }
}
