using System.Threading.Tasks;

namespace Telratro.Utils.Threading
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Reads the task's exception so a faulted task does not count as unobserved.
        /// </summary>
        public static void ObserveException(this Task task)
        {
            _ = task.Exception;
        }
    }
}
