using System;
using System.Threading;

namespace Telratro.Utils.Threading
{
    public static class Sleeper
    {
        /// <summary>
        /// Blocks for <paramref name="duration"/>, or until the token is cancelled; it returns
        /// without throwing in both cases.
        /// </summary>
        public static void Sleep(TimeSpan duration, CancellationToken cancellationToken)
        {
            cancellationToken.WaitHandle.WaitOne(duration);
        }
    }
}
