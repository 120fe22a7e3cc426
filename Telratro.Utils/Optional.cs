using System;

namespace Telratro.Utils
{
    /// <summary>
    /// A value that may be absent, for results where default(T) is a meaningful value.
    /// </summary>
    public struct Optional<T>
    {
        private readonly T _value;
        private readonly bool _hasValue;

        /// <summary>
        /// The empty value.
        /// </summary>
        public static Optional<T> None
        {
            get { return default(Optional<T>); }
        }

        /// <summary>
        /// Creates a value that is present, even when it is null.
        /// </summary>
        public Optional(T value)
        {
            _value = value;
            _hasValue = true;
        }

        /// <summary>
        /// Tells whether a value is present.
        /// </summary>
        public bool HasValue
        {
            get { return _hasValue; }
        }

        /// <summary>
        /// The value; throws <see cref="InvalidOperationException"/> when it is absent.
        /// </summary>
        public T Value
        {
            get
            {
                if (!_hasValue)
                {
                    throw new InvalidOperationException("The optional value is empty.");
                }
                return _value;
            }
        }

        /// <summary>
        /// Returns the value, or <paramref name="defaultValue"/> when it is absent.
        /// </summary>
        public T GetValueOrDefault(T defaultValue)
        {
            return _hasValue ? _value : defaultValue;
        }

        public override string ToString()
        {
            return _hasValue ? Convert.ToString(_value) : "None";
        }
    }
}
