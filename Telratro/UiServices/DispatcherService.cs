/*
 * Wraps a WPF Dispatcher so that callers can run work on its thread, either synchronously or as a
 * Task. The synchronous path catches an exception on the dispatcher thread and rethrows it on the
 * caller. The asynchronous path turns a DispatcherOperation's Completed and Aborted events into a
 * task result or a cancellation.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Telratro.Utils;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    internal class DispatcherService : IDispatcherService
    {
        private readonly Dispatcher _dispatcher;
        private readonly TaskScheduler _taskScheduler;

        public DispatcherService(Dispatcher dispatcher, TaskScheduler taskScheduler)
        {
            _dispatcher = dispatcher;
            _taskScheduler = taskScheduler;
        }

        public void Invoke(Action action)
        {
            InvokeCore(action);
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            // The closure writes the function's value into result, which is returned once Invoke
            // has finished.
            InvokeCore(() => result = func());
            return result;
        }

        private void InvokeCore(Action action)
        {
            Exception ex = null;
            // The exception is caught inside the dispatcher delegate and rethrown afterwards on
            // the calling thread through the Rethrow helper.
            _dispatcher.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ex = e;
                }
            });
            ex?.Rethrow();
        }

        public Task BeginInvoke(Action action)
        {
            return BeginInvokeCore(action);
        }

        public Task<T> BeginInvoke<T>(Func<T> function)
        {
            T result = default(T);
            // The continuation runs only on successful completion, so an aborted operation leaves
            // the returned task canceled.
            return BeginInvokeCore(() => result = function()).ContinueWith(t => result, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        private Task BeginInvokeCore(Action action)
        {
            var tcs = new TaskCompletionSource<object>();

            var operation = _dispatcher.BeginInvoke(action);

            EventHandler completed = null;
            EventHandler aborted = null;
            // Each handler detaches both handlers, so the operation keeps no references once it
            // has finished or aborted.
            completed = (s, e) =>
            {
                operation.Completed -= completed;
                operation.Aborted -= aborted;

                tcs.TrySetResult(null);
            };
            aborted = (s, e) =>
            {
                operation.Completed -= completed;
                operation.Aborted -= aborted;

                tcs.TrySetCanceled();
            };
            operation.Completed += completed;
            operation.Aborted += aborted;

            // The operation may already have finished before the handlers were attached, so its
            // completion is raised by hand. TrySetResult makes a second signal harmless.
            if (operation.Status == DispatcherOperationStatus.Completed)
            {
                completed(operation, EventArgs.Empty);
            }
            return tcs.Task;
        }

        public bool CheckAccess()
        {
            return _dispatcher.CheckAccess();
        }

        public TaskScheduler TaskScheduler => _taskScheduler;
    }
}
