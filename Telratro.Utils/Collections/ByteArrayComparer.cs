using System.Collections.Generic;

namespace Telratro.Utils.Collections
{
    /// <summary>
    /// Compares byte arrays by content.
    /// </summary>
    public class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        private static readonly ByteArrayComparer _default = new ByteArrayComparer();

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static ByteArrayComparer Default
        {
            get { return _default; }
        }

        /// <summary>
        /// True when both are null, or both have the same length and the same bytes.
        /// </summary>
        public bool Equals(byte[] x, byte[] y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null || x.Length != y.Length)
            {
                return false;
            }
            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
            {
                return 0;
            }
            unchecked
            {
                int hash = 17;
                foreach (var b in obj)
                {
                    hash = hash * 31 + b;
                }
                return hash;
            }
        }
    }
}
