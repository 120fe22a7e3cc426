using System;
using System.Threading;

namespace Telratro.Utils.Threading
{
    /// <summary>
    /// An auto-reset event that <see cref="Restart"/> sets only once the delay has passed since
    /// the last restart, so a burst of restarts releases one waiter once.
    /// </summary>
    public class DelayedAutoResetEvent
    {
        private readonly AutoResetEvent _event = new AutoResetEvent(false);
        private readonly Timer _timer;
        private readonly TimeSpan _delay;

        public DelayedAutoResetEvent(TimeSpan delay)
        {
            _delay = delay;
            _timer = new Timer(_ => _event.Set(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Schedules the event to be set after the delay, postponing a pending set.
        /// </summary>
        public void Restart()
        {
            _timer.Change(_delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Waits for the event; true when it was set within <paramref name="timeout"/> (and it is
        /// reset again).
        /// </summary>
        public bool Wait(TimeSpan timeout)
        {
            return _event.WaitOne(timeout);
        }
    }
}
