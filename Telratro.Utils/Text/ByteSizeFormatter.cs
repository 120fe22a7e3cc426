using System;
using System.Globalization;

namespace Telratro.Utils.Text
{
    /// <summary>
    /// Writes a size in bytes for a reader: "1 byte", "512 bytes", then "1.5 KB", "2.3 GB"... in
    /// steps of 1024, the prefix put before <see cref="ByteSymbol"/>.
    /// </summary>
    public class ByteSizeFormatter
    {
        private static readonly string[] _prefixes = { "K", "M", "G", "T", "P", "E" };

        public ByteSizeFormatter()
        {
            ByteSymbol = "B";
            ByteWord = "byte";
            BytesWord = "bytes";
        }

        public string ByteSymbol { get; set; }

        public string ByteWord { get; set; }

        public string BytesWord { get; set; }

        public int DecimalPlaces { get; set; }

        /// <summary>
        /// Sizes under 1024 are written in whole bytes with <see cref="ByteWord"/> or
        /// <see cref="BytesWord"/>; larger ones with <see cref="DecimalPlaces"/> decimals under the
        /// current culture.
        /// </summary>
        public string Format(long size)
        {
            if (Math.Abs(size) < 1024)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", size, Math.Abs(size) == 1 ? ByteWord : BytesWord);
            }

            double value = size;
            int prefix = -1;
            do
            {
                value /= 1024;
                prefix++;
            }
            while (Math.Abs(value) >= 1024 && prefix < _prefixes.Length - 1);

            return value.ToString("N" + DecimalPlaces, CultureInfo.CurrentCulture) + " " + _prefixes[prefix] + ByteSymbol;
        }
    }
}
