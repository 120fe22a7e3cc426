using System;
using System.Threading;

namespace Telratro.Utils
{
    /// <summary>
    /// Runs an action when disposed, once, so a scope can be closed with a using block.
    /// </summary>
    public class DisposableAction : IDisposable
    {
        private Action _action;

        public DisposableAction(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Runs the action on the first call; later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            var action = Interlocked.Exchange(ref _action, null);
            action?.Invoke();
        }
    }
}
