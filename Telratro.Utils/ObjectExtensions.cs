using System;
using System.Collections.Generic;
using System.Linq;

namespace Telratro.Utils
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Tells whether <paramref name="value"/> equals one of <paramref name="values"/>, by the
        /// type's default equality.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values != null && values.Contains(value, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Disposes the object unless it is null.
        /// </summary>
        public static void DisposeIfNotNull(this IDisposable disposable)
        {
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
