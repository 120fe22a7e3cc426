/*
 * Hosts plugins found by reflection and exposes a small view of the sync service to them. The
 * constructor subscribes to sync progress messages and re-raises each one as the SyncProgress
 * event, which plugins can observe. LoadPlugins creates every type in an assembly that is
 * assignable to IPlugin and initializes it with this host. A type that fails to construct or
 * initialize is logged and skipped. Only fully initialized plugins are kept. IsLoggedIn and
 * GetFileStatistics read the current sync service state and the sync database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;

using Telratro.Core.Business;
using Telratro.Core.Extensibility;
using Telratro.Core.Messages;
using static Telratro.Core.Services;
using Telratro.Utils;

namespace Telratro.Business
{
    public class PluginHost : IPluginHost
    {
        // Inside namespace Telratro.Business these names would bind to the classes, not to the services.
        private static Core.Business.ISyncService SyncService => Core.Services.SyncService;

        private static readonly ILog _log = LogManager.GetLogger(typeof(PluginHost));
        private readonly List<IPlugin> _plugins = new List<IPlugin>();

        public PluginHost()
        {
            // Subscribing here means progress is relayed for as long as the host lives, before any
            // plugin is loaded.
            Messenger.Default.Subscribe<SyncProgressEventArgs>(HandleSyncProgress);
        }

        private void HandleSyncProgress(object sender, SyncProgressEventArgs message)
        {
            OnSyncProgress(message);
        }

        protected virtual void OnSyncProgress(SyncProgressEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            EventHandler<SyncProgressEventArgs> handler = SyncProgress;
            if (handler != null) 
                handler(this, e);
        }

        public void LoadPlugins(Assembly assembly)
        {
            try
            {
                // Selects every type assignable to IPlugin. Types that cannot be instantiated fail
                // in CreateInstance and are logged and skipped.
                Type[] types = assembly.GetTypes().Where(t => typeof(IPlugin).IsAssignableFrom(t)).ToArray();
                foreach (var type in types)
                {
                    IPlugin plugin;
                    try
                    {
                        plugin = (IPlugin)Activator.CreateInstance(type);
                        _log.DebugFormat("Successfully created plugin instance of type '{0}'", type);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(string.Format("Error creating plugin instance of type '{0}'", type), ex);
                        continue;
                    }

                    try
                    {
                        // Plugins receive this host during initialization, which gives them access
                        // to SyncProgress, IsLoggedIn and GetFileStatistics.
                        plugin.Initialize(this);
                        _log.InfoFormat("Successfully initialized plugin '{0}', version {1}", plugin.Name, plugin.Version);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(string.Format("Error initializing plugin '{0}', version {1}", plugin.Name, plugin.Version), ex);
                        continue;
                    }

                    // Reached only when both construction and initialization succeeded.
                    _plugins.Add(plugin);
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-type handling, such as GetTypes itself, reach
                // here; they are logged and rethrown to the caller.
                _log.Error("Error loading plugins", ex);
                throw;
            }
        }

        public event EventHandler<SyncProgressEventArgs> SyncProgress;

        public bool IsLoggedIn
        {
            get { return SyncService.IsLoggedIn; }
        }

        public FileStatistics GetFileStatistics()
        {
            return DbFactory.GetSyncDatabase().Items.GetFileStatistics();
        }
    }
}
