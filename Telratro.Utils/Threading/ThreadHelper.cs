using System;

namespace Telratro.Utils.Threading
{
    /// <summary>
    /// Lets code that keeps per-thread resources (such as a database connection) release them
    /// before a thread ends: the thread calls <see cref="PerformCleanup"/>, and the handlers of
    /// <see cref="ThreadCleanup"/> run on it.
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// Raised on the thread that calls <see cref="PerformCleanup"/>.
        /// </summary>
        public static event EventHandler ThreadCleanup;

        /// <summary>
        /// Raises <see cref="ThreadCleanup"/> on the calling thread.
        /// </summary>
        public static void PerformCleanup()
        {
            ThreadCleanup?.Invoke(null, EventArgs.Empty);
        }
    }
}
