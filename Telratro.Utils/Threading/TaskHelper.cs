using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Telratro.Utils.Threading
{
    /// <summary>
    /// Starts work on the default (thread-pool) scheduler, whatever scheduler the caller runs on,
    /// so work started from a UI continuation does not land on the UI thread.
    /// </summary>
    public static class TaskHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TaskHelper));

        /// <summary>
        /// Runs <paramref name="action"/> on the thread pool.
        /// </summary>
        public static Task StartNew(Action action)
        {
            return Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs <paramref name="function"/> on the thread pool.
        /// </summary>
        public static Task<T> StartNew<T>(Func<T> function)
        {
            return Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs <paramref name="action"/> with <paramref name="options"/>. An exception is logged
        /// under <paramref name="name"/> before it faults the task. With
        /// <see cref="TaskCreationOptions.LongRunning"/> the action gets a thread of its own,
        /// which takes the name and raises <see cref="ThreadHelper.ThreadCleanup"/> when the
        /// action ends.
        /// </summary>
        public static Task StartNew(Action action, string name, TaskCreationOptions options = TaskCreationOptions.None)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            return StartNew(() =>
            {
                action();
                return true;
            }, name, options);
        }

        /// <summary>
        /// Runs <paramref name="function"/> as <see cref="StartNew(Action, string, TaskCreationOptions)"/>
        /// runs an action, and gives its result.
        /// </summary>
        public static Task<T> StartNew<T>(Func<T> function, string name, TaskCreationOptions options)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            bool ownThread = (options & TaskCreationOptions.LongRunning) != 0;
            return Task.Factory.StartNew(() =>
            {
                if (ownThread && Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = name;
                }
                try
                {
                    return function();
                }
                catch (Exception ex)
                {
                    _log.Error($"Task '{name}' failed", ex);
                    throw;
                }
                finally
                {
                    if (ownThread)
                    {
                        ThreadHelper.PerformCleanup();
                    }
                }
            }, CancellationToken.None, options, TaskScheduler.Default);
        }

        /// <summary>
        /// A task already completed with <paramref name="result"/>.
        /// </summary>
        public static Task<T> FromResult<T>(T result)
        {
            return Task.FromResult(result);
        }

        /// <summary>
        /// A task that completes after <paramref name="milliseconds"/>.
        /// </summary>
        public static Task Delay(int milliseconds)
        {
            return Task.Delay(milliseconds);
        }
    }
}
