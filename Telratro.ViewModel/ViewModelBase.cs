using System;
using System.ComponentModel;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using Telratro.ViewModel.UiServices;
using Telratro.Utils;

namespace Telratro.ViewModel
{
    /// <summary>
    /// Common base for screens. Services are resolved on first access, so building a view model
    /// does not require every service to be registered yet.
    /// </summary>
    public class ViewModelBase : ObservableBase
    {
        private readonly LazyService<ISettingsProvider> _settingsProvider = new LazyService<ISettingsProvider>();
        private readonly LazyService<IDispatcherService> _dispatcherService = new LazyService<IDispatcherService>();
        private readonly LazyService<INavigationService> _navigationService = new LazyService<INavigationService>();
        private readonly LazyService<IDialogService> _dialogService = new LazyService<IDialogService>();
        private readonly LazyService<ISyncService> _syncService = new LazyService<ISyncService>();
        private readonly LazyService<IWindowService> _windowService = new LazyService<IWindowService>();
        private readonly LazyService<ICultureService> _cultureService = new LazyService<ICultureService>();
        private readonly LazyService<IShellService> _shellService = new LazyService<IShellService>();
        private readonly LazyService<INotificationService> _notificationService = new LazyService<INotificationService>();
        private readonly LazyService<IUpdateManager> _updateManager = new LazyService<IUpdateManager>();

        /// <summary>
        /// Create a new ViewModelBase.
        /// </summary>
        protected ViewModelBase()
        {
            // Every instance subscribes to culture changes for its whole lifetime.
            Messenger.Default.Subscribe<CultureChangedEventArgs>(CultureChanged);
        }

        private void CultureChanged(object sender, EventArgs e)
        {
            // A null property name tells WPF bindings that all properties changed, so localized
            // text refreshes after a language switch.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Resolves straight from the locator on each call, with no caching, unlike the lazy
        /// properties below.
        /// </summary>
        protected T GetService<T>(string name = null)
        {
            return ServiceLocator.Instance.GetService<T>(name);
        }

        /// <summary>
        /// Gets the settings provider.
        /// </summary>
        /// <value>The settings provider.</value>
        protected internal ISettingsProvider SettingsProvider
        {
            get { return _settingsProvider.Value; }
        }

        /// <summary>
        /// Gets the dispatcher service.
        /// </summary>
        /// <value>The dispatcher service.</value>
        protected internal IDispatcherService DispatcherService
        {
            get { return _dispatcherService.Value; }
        }

        /// <summary>
        /// Gets the navigation service.
        /// </summary>
        /// <value>The navigation service.</value>
        protected internal INavigationService NavigationService
        {
            get { return _navigationService.Value; }
        }

        /// <summary>
        /// Gets the dialog service.
        /// </summary>
        /// <value>The dialog service.</value>
        protected internal IDialogService DialogService
        {
            get { return _dialogService.Value; }
        }

        /// <summary>
        /// Gets the sync service.
        /// </summary>
        /// <value>The sync service.</value>
        protected internal ISyncService SyncService
        {
            get { return _syncService.Value; }
        }

        /// <summary>
        /// Gets the window service.
        /// </summary>
        /// <value>The window service.</value>
        protected internal IWindowService WindowService
        {
            get { return _windowService.Value; }
        }

        /// <summary>
        /// Gets the culture service.
        /// </summary>
        /// <value>The culture service.</value>
        protected internal ICultureService CultureService
        {
            get { return _cultureService.Value; }
        }

        /// <summary>
        /// Gets the shell service.
        /// </summary>
        /// <value>The shell service.</value>
        protected IShellService ShellService
        {
            get { return _shellService.Value; }
        }

        protected INotificationService NotificationService
        {
            get
            {
                return _notificationService.Value;
            }
        }

        protected IUpdateManager UpdateManager
        {
            get { return _updateManager.Value; }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        protected internal Settings Settings
        {
            // Reads through the provider every time, so a replaced Settings object is picked up.
            get { return SettingsProvider.Settings; }
        }

        /// <summary>
        /// Defaults to the product name; screens override it to show their own title.
        /// </summary>
        public virtual string Title
        {
            get { return SoftwareInfo.ProductName; }
        }

        /// <summary>
        /// Set e.Cancel to stop leaving this screen; dialogs call this from OnClosing.
        /// </summary>
        public virtual void OnLeaving(CancelEventArgs e)
        {
        }

        /// <summary>
        /// Runs once the screen has been left; dialogs call this from OnClosed.
        /// </summary>
        public virtual void OnLeave()
        {
        }
    }
}
