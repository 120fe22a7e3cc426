using System;
using System.Threading.Tasks;

namespace Telratro.ViewModel.UiServices
{
    /// <summary>
    /// Defines a service allowing callers to perform invoking actions on a Dispatcher.
    /// </summary>
    public interface IDispatcherService
    {
        /// <summary>
        /// Executes the specified delegate synchronously on the thread the Dispatcher is associated with.
        /// </summary>
        /// <param name="action">The <see cref="Action"/> to execute.</param>
        void Invoke(Action action);

        /// <summary>
        /// Executes the specified delegate synchronously on the thread the Dispatcher is associated with.
        /// </summary>
        /// <param name="func">The <see cref="Func{TResult}"/> to execute.</param>
        T Invoke<T>(Func<T> func);

        /// <summary>
        /// Equeues work item. 
        /// Executes the specified delegate asynchronously on the thread the Dispatcher is associated with. 
        /// </summary>
        /// <param name="action">The <see cref="Action"/> to execute.</param>
        Task BeginInvoke(Action action);

        /// <summary>
        /// Equeues work item. 
        /// Executes the specified delegate asynchronously on the thread the Dispatcher is associated with. 
        /// </summary>
        /// <param name="function">function to execute.</param>
        Task<T> BeginInvoke<T>(Func<T> function);

        /// <summary>
        /// Determines whether the calling thread has access to this Dispatcher.
        /// </summary>
        /// <returns>
        /// true if the calling thread has access to this <see cref="T:System.Windows.Threading.Dispatcher"/>; otherwise, false.
        /// </returns>
        bool CheckAccess();

        /// <summary>
        /// Gets a TaskScheduler associated with this instance of DispatcherService.
        /// </summary>
        TaskScheduler TaskScheduler
        {
            // Used as a continuation scheduler so that continuations run on the dispatcher thread.
            get;
        }
    }
}
