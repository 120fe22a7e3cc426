using System;
using System.Threading;

namespace Telratro.Utils.Threading
{
    /// <summary>
    /// Runs a callback once the delay has passed since the last <see cref="Restart"/>, so a burst
    /// of restarts gives a single call. The callback runs on a thread-pool thread.
    /// </summary>
    public class DelayTimer : IDisposable
    {
        private readonly Timer _timer;
        private readonly TimeSpan _delay;
        private bool _disposed;

        public DelayTimer(Action callback, TimeSpan delay)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            _delay = delay;
            _timer = new Timer(_ => callback(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Starts the delay again from now; a pending call is postponed.
        /// </summary>
        public void Restart()
        {
            lock (_timer)
            {
                if (!_disposed)
                {
                    _timer.Change(_delay, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Stops the timer; a pending call is dropped.
        /// </summary>
        public void Dispose()
        {
            lock (_timer)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _timer.Dispose();
                }
            }
        }
    }
}
