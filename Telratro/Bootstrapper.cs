using System.IO;
using System.Reflection;
using log4net;
using Telratro.Business;
using Telratro.Communication;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Core.Data;
using Telratro.Core.Extensibility;
using Telratro.Core.FileSystem;
using Telratro.Data;
using Telratro.FileSystem;
using Telratro.Utils;

namespace Telratro
{
    /// <summary>
    /// Creates the non-UI services and registers them in the <see cref="ServiceLocator"/> that
    /// <see cref="Services"/> reads. App calls it at the start, before the UI services.
    /// </summary>
    public static class Bootstrapper
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Bootstrapper));

        /// <summary>
        /// Registers every business service; SyncService comes after the others, since its
        /// constructor reads them, and the plug-ins last, since their Initialize may read the host,
        /// which reads SyncService.
        /// </summary>
        public static void RegisterServices()
        {
            var locator = ServiceLocator.Instance;
            locator.Register<IFileSystem>(new FileSystemProvider());
            locator.Register<ISettingsProvider>(new SettingsProvider());
            locator.Register<IDatabaseFactory>(new DatabaseFactory());
            locator.Register<ISyncQueueManager>(new SyncQueueManager());
            locator.Register<ISyncClient>(new SyncClient());
            locator.Register<IShellService>(new ShellService());
            locator.Register<ISystemService>(new SystemService());
            locator.Register<IGuidProvider>(new GuidProvider());
            locator.Register<IQueryStringParser>(new QueryStringParser());
            locator.Register<IOAuthAuthorizationProvider>(new OAuthAuthorizationProvider());
            locator.Register<IUpdateManager>(new UpdateManager());
            locator.Register<IFileImportManager>(new FileImportManager());
            locator.Register<ISyncService>(new SyncService());

            var pluginHost = new PluginHost();
            locator.Register<IPluginHost>(pluginHost);
            string pluginFolder = Path.Combine(SoftwareInfo.AppPath, "Plugins");
            if (Directory.Exists(pluginFolder))
            {
                foreach (string file in Directory.GetFiles(pluginFolder, "*.dll"))
                {
                    _log.InfoFormat("Loading plugins from '{0}'", file);
                    pluginHost.LoadPlugins(Assembly.LoadFrom(file));
                }
            }
        }
    }
}
