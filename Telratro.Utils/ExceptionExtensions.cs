using System;
using System.Runtime.ExceptionServices;

namespace Telratro.Utils
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Throws the exception again, keeping its original stack trace.
        /// </summary>
        public static void Rethrow(this Exception ex)
        {
            ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}
