using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace Telratro.Utils
{
    public static class LoggerRepositoryExtensions
    {
        /// <summary>
        /// Lowers the root logger's level to Debug.
        /// </summary>
        public static void EnableDebugLogs(this ILoggerRepository repository)
        {
            SetRootLevel(repository, Level.Debug);
        }

        /// <summary>
        /// Raises the root logger's level back to Info, so debug messages are dropped.
        /// </summary>
        public static void DisableDebugLogs(this ILoggerRepository repository)
        {
            SetRootLevel(repository, Level.Info);
        }

        private static void SetRootLevel(ILoggerRepository repository, Level level)
        {
            var hierarchy = repository as Hierarchy;
            if (hierarchy == null)
            {
                return;
            }
            hierarchy.Root.Level = level;
            hierarchy.RaiseConfigurationChanged(System.EventArgs.Empty);
        }
    }
}
