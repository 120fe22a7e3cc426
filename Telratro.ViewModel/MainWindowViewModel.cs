/*
 * Drives the main window and the tray icon. It holds the current page view model with a
 * back-stack, and turns messages from the sync core into tray state, notifications and dialogs;
 * the messages cover login and logout, sync progress, errors, updates and prompts, and arrive
 * through Messenger.Default. It also exposes the tray menu commands. The constructor subscribes
 * the handlers, and Initialize must be called afterwards to show a pending guided tour, run
 * post-update checks and open the login page. The tray is described by TrayVisualState plus a
 * tooltip generator delegate, which UpdateTray recomputes from the last stored sync progress. Slow
 * service calls run through TaskHelper, and their continuations are scheduled on
 * DispatcherService.TaskScheduler.
 */
namespace Telratro.ViewModel
{
    using Localization;
    using Pri.LongPath;
    using Telratro.Core;
    using Telratro.Core.Business;
    using Telratro.Utils;
    using Telratro.Utils.IO;
    using Telratro.Utils.Text;
    using Telratro.Utils.Threading;
    using Telratro.ViewModel.UiServices;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Also serves as an INavigationService: NavigateTo, GoBack and ClearHistory decide which child
    /// view model is Current, and the window shows that page.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, INavigationService
    {
        /// <summary>
        /// Records failures when fetching the web access URL and when sharing files by email.
        /// </summary>
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(MainWindowViewModel));
        /// <summary>
        /// Created once from an empty StorageInfo; StorageChanged updates this same instance, so
        /// anything bound to StorageInfo keeps one object.
        /// </summary>
        private readonly StorageInfoViewModel _storageInfo = new StorageInfoViewModel(new StorageInfo());
        /// <summary>
        /// Back-stack of earlier pages: NavigateTo appends to the end and GoBack takes from the
        /// end.
        /// </summary>
        private readonly List<ViewModelBase> _history = new List<ViewModelBase>();
        private ViewModelBase _current;

        private string _trayVisualState;
        private bool _hasUnreadNotifications;
        /// <summary>
        /// Called on every read of TrayToolTip, so a generator can build text from live progress
        /// rather than from a fixed string.
        /// </summary>
        private Func<string> _trayToolTipGenerator;
        /// <summary>
        /// The transfer whose ProgressChanged event is hooked; it is kept so UpdateTray can unhook
        /// it before hooking another one.
        /// </summary>
        private Core.Messages.TransferProgress _transferProgress;
        /// <summary>
        /// Last sync progress message received. When it is null, UpdateTray uses the idle states.
        /// Most statuses clear it once shown, while Synchronizing keeps it so a later UpdateTray
        /// call can show it again.
        /// </summary>
        private Core.Messages.SyncProgressEventArgs _syncProgress;
        /// <summary>
        /// Held weakly, so the events center window can be reused while it is alive without this
        /// field keeping it alive; the target starts as null.
        /// </summary>
        private WeakReference _eventsCenterWindowRef = new WeakReference(null);

        public MainWindowViewModel()
        {
            // Starting values match the not-logged-in branch of UpdateTray.
            _trayToolTipGenerator = () => LocalizedStrings.NotLoggedInToolTip;
            _trayVisualState = "Offline";

            // Each handler below is registered by message type; the handlers run whenever the core
            // publishes that message type.
            Messenger.Default.Subscribe<LoginSuccessfulEventArgs>(LoginSuccessful);
            Messenger.Default.Subscribe<Core.Messages.ErrorEventArgs>(Error);
            Messenger.Default.Subscribe<Core.Messages.AccessLinkEventArgs>(AccessLinkRequested);
            Messenger.Default.Subscribe<Core.Messages.EmailShareRequestEventArgs>(EmailShareRequested);
            Messenger.Default.Subscribe<Core.Messages.SyncProgressEventArgs>(SyncProgress);
            Messenger.Default.Subscribe<Core.Messages.LoggedOutEventArgs>(LoggedOut);
            Messenger.Default.Subscribe<Core.Messages.ConnectionLostEventArgs>(ConnectionLost);
            Messenger.Default.Subscribe<Core.Messages.ConnectionRestoredEventArgs>(ConnectionRestored);
            Messenger.Default.Subscribe<Core.Messages.UpdateAvailableEventArgs>(UpdateAvailable);
            Messenger.Default.Subscribe<Core.Messages.UpdateDownloadProgressEventArgs>(UpdateDownloadProgress);
            Messenger.Default.Subscribe<Core.Messages.ExitRequiredEventArgs>(ExitRequired);
            Messenger.Default.Subscribe<Core.Messages.FileIgnoredEventArgs>(FileIgnored);
            Messenger.Default.Subscribe<Core.Messages.ProxyCredentialsPromptEventArgs>(ProxyCredentialsPrompt);
            Messenger.Default.Subscribe<Core.Messages.ImportMediaPromptEventArgs>(ImportMediaPrompt);
            Messenger.Default.Subscribe<Core.Messages.FileImportProgressEventArgs>(FileImportProgress);
            Messenger.Default.Subscribe<Core.Messages.ServerChangeNotificationEventArgs>(ServerChangeNotification);
            Messenger.Default.Subscribe<Core.Messages.CrmNotificationEventArgs>(CrmNotificationReceived);
            Messenger.Default.Subscribe<Core.Messages.StorageChangedEventArgs>(StorageChanged);
            Messenger.Default.Subscribe<Core.Messages.FirstDeletionEventArgs>(FirstDeletion);
            Messenger.Default.Subscribe<Core.Messages.UnsyncedItemEventArgs>(OnUnsyncedItem);
        }

        #region Init

        /// <summary>
        /// The order matters: the guided tour dialog first, then the post-update prompts, then the
        /// login page, so the modal steps do not overlap.
        /// </summary>
        public void Initialize()
        {
            if (Settings.ShowGuidedTour)
                ShowGuidedTour();

            PerformPostUpdateActions();
            bool autoLogin = Settings.AutoLogin;
            bool checkUpdate = true;
            // Starts the login page with no status message and no error, asking it to check for
            // updates and to use the saved auto-login setting.
            GotoLogin(autoLogin, null, false, checkUpdate);
        }

        #endregion Init

        #region Presentation Properties

        public override string Title
        {
            get
            {
                // Adds the page title when there is one: a base title "X" and a page title "Y"
                // give "X - Y", while an empty page title gives just "X".
                if (Current != null && !Current.Title.IsNullOrEmpty())
                    return string.Format("{0} - {1}", base.Title, Current.Title);
                else
                    return base.Title;
            }
        }

        public ViewModelBase Current
        {
            get { return _current; }
            set
            {
                // Title depends on Current, so it is raised only when SetProperty reports a real
                // change.
                if (SetProperty(ref _current, value, nameof(Current)))
                    OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Runs the generator on each read; if there is no generator, or it returns null, the
        /// tooltip is an empty string.
        /// </summary>
        public string TrayToolTip => _trayToolTipGenerator?.Invoke() ?? string.Empty;

        public string TrayVisualState
        {
            get { return _trayVisualState; }
            set { SetProperty(ref _trayVisualState, value, nameof(TrayVisualState)); }
        }

        /// <summary>
        /// The format string uses named placeholders, which are filled from the anonymous object's
        /// ProductName property.
        /// </summary>
        public string OpenSyncFolderText => LocalizedStrings.OpenSyncFolderActionTextFormat.Format(new { SoftwareInfo.ProductName });

        public string OpenWebSiteText => LocalizedStrings.OpenWebSiteActionTextFormat.Format(new { SoftwareInfo.ProductName });

        public StorageInfoViewModel StorageInfo => _storageInfo;

        public bool IsLoggedIn => SyncService.IsLoggedIn;

        public bool HasUnreadNotifications
        {
            get { return _hasUnreadNotifications; }
            set { SetProperty(ref _hasUnreadNotifications, value, nameof(HasUnreadNotifications)); }
        }

        public string SendToFriendText => LocalizedStrings.SendToFriendTitleFormat.Format(new { SoftwareInfo.ProductName });

        /// <summary>
        /// Turning this on or off switches log4net debug output at once and saves the setting;
        /// setting the value it already has does nothing and saves nothing.
        /// </summary>
        public bool EnableDebugLogs
        {
            get { return Settings.EnableDebugLogs; }
            set
            {
                if (Settings.EnableDebugLogs != value)
                {
                    if (value)
                        log4net.LogManager.GetRepository().EnableDebugLogs();
                    else
                        log4net.LogManager.GetRepository().DisableDebugLogs();

                    Settings.EnableDebugLogs = value;
                    SettingsProvider.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Saved only when the value actually changes, like EnableDebugLogs but without touching
        /// logging.
        /// </summary>
        public bool DisableOverlays
        {
            get { return Settings.DisableOverlays; }
            set
            {
                if (Settings.DisableOverlays != value)
                {
                    Settings.DisableOverlays = value;
                    SettingsProvider.SaveSettings();
                }
            }
        }

        /// <summary>
        /// Each command getter builds a new DelegateCommand on every read; the CanExecute lambdas
        /// read the current state each time they are evaluated.
        /// </summary>
        public ICommand QuitCommand => new DelegateCommand(Quit);

        /// <summary>
        /// Enabled only when logged in and a sync folder is configured; OpenSyncFolder checks the
        /// folder again itself.
        /// </summary>
        public ICommand OpenSyncFolderCommand => new DelegateCommand(OpenSyncFolder, () => IsLoggedIn && !Settings.SyncFolder.IsNullOrEmpty());

        public ICommand OpenWebSiteCommand => new DelegateCommand(OpenWebSite);

        /// <summary>
        /// Enabled only when logged in and a storage upgrade URL is configured.
        /// </summary>
        public ICommand GetMoreStorageCommand => new DelegateCommand(GetMoreStorage, () => IsLoggedIn && !Settings.MoreStorageUrl.IsNullOrEmpty());

        public ICommand ShowSettingsCommand => new DelegateCommand(ShowSettings);

        public ICommand SuspendSyncCommand => new DelegateCommand(SuspendSync, () => SyncService.CanSuspendSync);

        public ICommand ResumeSyncCommand => new DelegateCommand(ResumeSync, () => SyncService.CanResumeSync);

        public ICommand DefaultTrayMenuCommand => new DelegateCommand(ExecuteDefaultTrayAction);

        /// <summary>
        /// Enabled whenever a feedback address is set; SendFeedback later decides whether it is an
        /// email or a URL.
        /// </summary>
        public ICommand SendFeedbackCommand => new DelegateCommand(SendFeedback, () => !Settings.FeedbackEmail.IsNullOrEmpty());

        public ICommand ShowEventsCenterCommand => new DelegateCommand(ShowEventsCenter, () => IsLoggedIn);

        public ICommand SendToFriendCommand => new DelegateCommand(SendToFriend, () => IsLoggedIn && Settings.CanSendToFriend);

        public ICommand OpenAppDataCommand => new DelegateCommand(OpenAppData);

        public ICommand ForceFullSyncCommand => new DelegateCommand(ForceFullSync);

        /// <summary>
        /// The tour is shown modally; the flag is cleared and saved only after the dialog closes,
        /// so the tour appears once.
        /// </summary>
        private void ShowGuidedTour()
        {
            var vm = new GuidedTourViewModel();
            DialogService.ShowDialog(vm);

            Settings.ShowGuidedTour = false;
            SettingsProvider.SaveSettings();
        }

        #endregion Presentation Properties

        #region Event handlers

        /// <summary>
        /// After login the tray is recomputed and the settings page replaces the login page without
        /// keeping it in history, so GoBack cannot return to the login page. The window then
        /// minimizes to the tray, and the logged-in state and the unread flag are refreshed from
        /// the sync service.
        /// </summary>
        private void LoginSuccessful(object sender, EventArgs e)
        {
            UpdateTray();
            NavigateTo(new SettingsViewModel(), false);
            WindowService.MinimizeToTray();
            OnPropertyChanged(nameof(IsLoggedIn));
            HasUnreadNotifications = SyncService.HasUnreadNotifications;
        }

        /// <summary>
        /// Checks CanSuspendSync again, so a direct call made without the command's CanExecute
        /// check does nothing when suspending isn't possible.
        /// </summary>
        private void SuspendSync()
        {
            if (SyncService.CanSuspendSync)
                SyncService.SuspendSync();
        }

        /// <summary>
        /// Same double check as SuspendSync, using CanResumeSync.
        /// </summary>
        private void ResumeSync()
        {
            if (SyncService.CanResumeSync)
                SyncService.ResumeSync();
        }

        /// <summary>
        /// Navigates only when the settings page isn't already shown, keeping the previous page in
        /// history; the window is restored in both cases.
        /// </summary>
        private void ShowSettings()
        {
            if (Current as SettingsViewModel == null)
                NavigateTo(new SettingsViewModel(), true);
            WindowService.Restore();
        }

        private void OpenSyncFolder()
        {
            // The path is passed to the shell with a final separator added.
            if (!Settings.SyncFolder.IsNullOrEmpty())
                ShellService.Run(PathHelper.EnsureFinalSeparator(Settings.SyncFolder));
        }

        /// <summary>
        /// Gets the web access URL on a background task, then opens it on the UI scheduler; if the
        /// lookup faults, it logs the failure and opens Settings.ActualServerUri instead.
        /// </summary>
        private void OpenWebSite() =>
            TaskHelper.StartNew(() => SyncService.GetWebAccessUrl())
            .ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    _log.Error("Error getting web access URL");
                    ShellService.Run(Settings.ActualServerUri);
                }
                else
                {
                    ShellService.Run(t.Result);
                }
            }, DispatcherService.TaskScheduler);

        private void GetMoreStorage()
        {
            string url = Settings.MoreStorageUrl;
            if (!url.IsNullOrEmpty())
                ShellService.Run(url);
        }

        /// <summary>
        /// Runs entirely on a background task, including ShellService.Run. A valid email address
        /// becomes a mailto link with a subject and a body of system details. An absolute URL is
        /// opened as it is, and any other value makes the method return without opening anything.
        /// </summary>
        private void SendFeedback()
        {
            TaskHelper.StartNew(() =>
            {
                string url;
                if (Settings.FeedbackEmail.IsValidEmail())
                {
                    string subject = LocalizedStrings.FeedbackEmailSubject.Format(new { SoftwareInfo.ProductName });
                    var accountInfo = SyncService.AccountInfo;
                    // A null AccountInfo counts as a free account, so no premium suffix is added.
                    if (accountInfo?.IsPaidAccount == true)
                        subject += LocalizedStrings.FeedbackEmailSubjectPremiumSuffix;

                    // The subject and body are escaped with Uri.EscapeDataString so spaces, line
                    // breaks and '&' don't break the mailto query; for example, each space becomes
                    // %20.
                    url = "mailto:{address}?subject={subject}&body={body}".Format(new { address = Settings.FeedbackEmail, subject = Uri.EscapeDataString(subject), body = Uri.EscapeDataString(GetSystemInfo()) });
                }
                else if (Settings.FeedbackEmail.IsValidUrl(UriKind.Absolute))
                {
                    url = Settings.FeedbackEmail;
                }
                else
                    return;

                ShellService.Run(url);
            });
        }

        /// <summary>
        /// Builds a plain-text block of diagnostics that starts with a blank line and a "---"
        /// separator. The folder details and the system info are indented with a tab so they sit
        /// under their headings.
        /// </summary>
        private string GetSystemInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine();
            sb.AppendLine("---");
            sb.AppendLine(LocalizedStrings.TechnicalInfoHeaderText);
            sb.AppendLineFormat("Application: {0} {1}", SoftwareInfo.ProductName, SoftwareInfo.Version);
            sb.AppendLineFormat("\tInstallation path: {0}", SoftwareInfo.AppPath);
            string syncFolder = Settings.SyncFolder;
            if (syncFolder.IsNullOrEmpty())
            {
                sb.AppendLineFormat("\tSync folder: not set");
            }
            else
            {
                sb.AppendLineFormat("\tSync folder: {0}", syncFolder);
                // Folder details are added only when a sync folder is set; otherwise a "not set"
                // line is written instead.
                sb.Append(Core.Services.FileSystem.GetFolderDetails(syncFolder).Indent("\t"));
            }

            sb.AppendLineFormat("\tServer URL: {0}", Settings.ServerUri);
            sb.AppendLineFormat("\tUsername: {0}", Settings.Email);
            // A null Proxy is reported as False rather than raising an exception.
            sb.AppendLineFormat("\tUsing proxy: {0}", Settings.Proxy != null && Settings.Proxy.UseProxy);
            sb.AppendLineFormat("System information:");
            sb.Append(Core.Services.System.GetSystemInfo().Indent("\t"));
            return sb.ToString();
        }

        /// <summary>
        /// Sends only when the dialog result is true; a false or null result (the dialog was
        /// closed) does nothing.
        /// </summary>
        private void SendToFriend()
        {
            var vm = new SendToFriendViewModel();
            var result = DialogService.ShowDialog(vm);
            if (result == true)
            {
                TaskHelper.StartNew(() => SyncService.SendToFriend(vm.FriendEmail, vm.Message))
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            // The fault is marked as observed before the user is told, and only a
                            // generic error text is shown.
                            t.ObserveException();
                            NotificationService.Notify(LocalizedStrings.SendToFriendErrorText, NotificationType.Error);
                        }
                        else
                        {
                            NotificationService.Notify(LocalizedStrings.SendToFriendSuccessText);
                        }
                    }, DispatcherService.TaskScheduler);
            }
        }

        private void OpenAppData()
        {
            ShellService.Run(SoftwareInfo.AppDataPath.EnsureFinalSeparator());
        }

        /// <summary>
        /// Public so other code can quit; the ExitRequired message uses it too.
        /// </summary>
        public void Quit()
        {
            WindowService.Quit();
        }

        /// <summary>
        /// Shown as a modal warning, so the logout handling waits until the user closes it.
        /// </summary>
        private void ShowPaymentDefaultMessage()
        {
            string message = LocalizedStrings.PaymentDefaultMessageFormat.Format(new { SoftwareInfo.ProductName });
            DialogService.ShowMessage(message, null, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion Event handlers

        #region INavigationService implementation

        /// <summary>
        /// Pushes the current page only when asked to and when there is one. For example, going
        /// from login to settings with keepCurrentInHistory false leaves the history unchanged.
        /// </summary>
        public void NavigateTo(ViewModelBase destination, bool keepCurrentInHistory = true)
        {
            if (keepCurrentInHistory && Current != null)
                _history.Add(Current);
            Current = destination;
        }

        /// <summary>
        /// Makes the last history entry Current, then removes it, and returns it. With an empty
        /// history it returns null and leaves Current unchanged.
        /// </summary>
        public ViewModelBase GoBack()
        {
            if (_history.Count > 0)
            {
                Current = _history.Last();
                _history.RemoveAt(_history.Count - 1);
                return Current;
            }
            else
                return null;
        }

        /// <summary>
        /// Empties the back-stack only; Current stays as it is.
        /// </summary>
        public void ClearHistory()
        {
            _history.Clear();
        }

        #endregion INavigationService implementation

        #region Private Methods

        /// <summary>
        /// The default tray action opens the sync folder when logged in, and otherwise brings the
        /// window back so the user can log in.
        /// </summary>
        private void ExecuteDefaultTrayAction()
        {
            if (IsLoggedIn)
                OpenSyncFolder();
            else
                WindowService.Restore();
        }

        /// <summary>
        /// A suppressed error shows nothing. Otherwise the IsWarning flag picks the notification
        /// type, and a null message is replaced by the generic sync error text.
        /// </summary>
        private void Error(object sender, Core.Messages.ErrorEventArgs e)
        {
            NotificationType type = e.IsWarning ? NotificationType.Warning : NotificationType.Error;
            if (!e.SuppressNotification)
                NotificationService.Notify(e.Message ?? LocalizedStrings.SyncErrorText, type);
        }

        /// <summary>
        /// Stores the message first, because UpdateTray reads the stored field rather than this
        /// argument.
        /// </summary>
        private void SyncProgress(object sender, Core.Messages.SyncProgressEventArgs e)
        {
            _syncProgress = e;
            UpdateTray();
        }

        /// <summary>
        /// Unhooks the previous transfer first, so the handler stays attached to at most the one
        /// transfer hooked below.
        /// </summary>
        private void UpdateTray()
        {
            if (_transferProgress != null)
                _transferProgress.ProgressChanged -= TransferProgressChanged;

            // The local copy is what the Synchronizing tooltip lambda captures, so the tooltip
            // still has its data after the field is cleared.
            var progress = _syncProgress;
            if (progress == null)
            {
                // With no stored progress the order is: an update download in progress, then
                // logged in (Ready or SyncSuspended depending on IsSyncEnabled), then Offline.
                if (UpdateManager.IsDownloading)
                {
                    TrayToolTipGenerator = () => LocalizedStrings.DownloadingUpdateText;
                    TrayVisualState = "DownloadingUpdate";
                }
                else if (SyncService.IsLoggedIn)
                {
                    if (SyncService.IsSyncEnabled)
                    {
                        TrayVisualState = "Ready";
                        TrayToolTipGenerator = () => LocalizedStrings.ReadyToolTip;
                    }
                    else
                    {
                        TrayVisualState = "SyncSuspended";
                        TrayToolTipGenerator = () => LocalizedStrings.SyncSuspendedToolTip;
                    }
                }
                else
                {
                    TrayToolTipGenerator = () => LocalizedStrings.NotLoggedInToolTip;
                    TrayVisualState = "Offline";
                }
            }
            else
            {
                // Hooks the new transfer so that each percentage change re-raises TrayToolTip.
                _transferProgress = progress.TransferProgress;
                if (_transferProgress != null)
                    _transferProgress.ProgressChanged += TransferProgressChanged;

                switch (progress.Status)
                {
                    // Idle drops both the transfer and the stored progress, so the next
                    // UpdateTray falls back to the idle states.
                    case Core.Messages.SyncStatus.Idle:
                        {
                            // The handler hooked above is taken off before the transfer is dropped.
                            if (_transferProgress != null)
                                _transferProgress.ProgressChanged -= TransferProgressChanged;
                            _transferProgress = null;
                            TrayToolTipGenerator = () => LocalizedStrings.ReadyToolTip;
                            TrayVisualState = "Ready";
                            _syncProgress = null;
                            break;
                        }

                    // Analyzing, Suspended and Error clear the stored progress once shown, so a
                    // later UpdateTray call without new progress falls back to the idle states.
                    case Core.Messages.SyncStatus.Analyzing:
                        TrayToolTipGenerator = () => LocalizedStrings.AnalyzingToolTip;
                        TrayVisualState = "Synchronizing";
                        _syncProgress = null;
                        break;

                    case Core.Messages.SyncStatus.Synchronizing:
                        // Builds the text at read time. A current transfer "a.txt" at 0.42 shows
                        // as "a.txt" followed by the percentage in brackets, for example 42%, in
                        // the current culture's form. A pending-count line is added when there are
                        // pending transfers.
                        TrayToolTipGenerator = () =>
                        {
                            var lines = new List<string>();
                            if (!string.IsNullOrEmpty(progress.CurrentTransfer))
                            {
                                string current = progress.CurrentTransfer;
                                // The string is non-empty here, but TransferProgress itself can be
                                // null, as the check above shows; then no percentage is shown.
                                double? currentProgress = progress.TransferProgress?.CurrentProgress;
                                if (currentProgress != null)
                                    current += string.Format(" ({0:P0})", currentProgress);

                                lines.Add(current);
                            }

                            // The format is filled from the progress object itself, so its
                            // placeholders name that object's properties; the line appears only
                            // when the pending count is above zero.
                            if (progress.PendingTransfers > 0)
                                lines.Add(LocalizedStrings.PendingTransfersFormat.Format(progress));

                            // If there is neither a current transfer nor any pending transfer, the
                            // tooltip is empty.
                            return string.Join(Environment.NewLine, lines);
                        };
                        TrayVisualState = "Synchronizing";
                        break;

                    case Core.Messages.SyncStatus.Suspended:
                        TrayToolTipGenerator = () => LocalizedStrings.SyncSuspendedToolTip;
                        TrayVisualState = "SyncSuspended";
                        _syncProgress = null;
                        break;

                    case Core.Messages.SyncStatus.Error:
                        TrayToolTipGenerator = () => LocalizedStrings.SyncErrorText;
                        TrayVisualState = "SyncError";
                        _syncProgress = null;
                        break;
                }
            }
        }

        /// <summary>
        /// The value is ignored; raising TrayToolTip makes the binding run the generator again,
        /// which reads the new percentage.
        /// </summary>
        private void TransferProgressChanged(object sender, double? value)
        {
            OnPropertyChanged(nameof(TrayToolTip));
        }

        /// <summary>
        /// The access link dialog is handed to DispatcherService.BeginInvoke rather than shown
        /// directly from the message handler.
        /// </summary>
        private void AccessLinkRequested(object sender, Core.Messages.AccessLinkEventArgs e) =>
            DispatcherService.BeginInvoke<bool?>(() => DialogService.ShowDialog(new AccessLinkViewModel(e)));

        /// <summary>
        /// When called off the UI thread, it queues itself on the dispatcher and returns, so the
        /// dialog is built only once and only on the UI thread.
        /// </summary>
        private void EmailShareRequested(object sender, Core.Messages.EmailShareRequestEventArgs e)
        {
            if (!DispatcherService.CheckAccess())
            {
                DispatcherService.BeginInvoke(() => EmailShareRequested(sender, e));
                return;
            }

            var vm = new EmailShareViewModel(e);
            if (DialogService.ShowDialog(vm) == true)
            {
                // The share call runs in the background with the recipients converted to contacts;
                // the result is reported on the UI scheduler.
                TaskHelper.StartNew(() =>
                SyncService.ShareByEmail(vm.Recipients.Select(r => r.ToContact()), vm.Subject, vm.Message, vm.Items, vm.PasswordProtected, vm.Password, vm.IsSharedFolder, vm.NotifyOnFileAdded))

                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        _log.Error("Error sharing files", t.Exception);
                        DialogService.ShowMessage(LocalizedStrings.ErrorSharingFiles, null, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // More than one item uses the plural success text; one item (or none) uses
                        // the singular text.
                        var text = vm.Items.Count > 1 ? LocalizedStrings.FilesSharedSuccessfully : LocalizedStrings.FileSharedSuccessfully;
                        NotificationService.Notify(text);
                    }
                }, DispatcherService.TaskScheduler);
            }
        }

        /// <summary>
        /// Reuses the login page if it is already Current; otherwise it creates one and navigates
        /// to it, keeping the current page in history. The message and error flag are always
        /// overwritten, so a null message clears an earlier one.
        /// </summary>
        private void GotoLogin(bool autoLogin, string message = null, bool isError = false, bool checkUpdate = false)
        {
            var vm = Current as LoginViewModel;
            if (vm == null)
            {
                vm = new LoginViewModel();
                NavigateTo(vm, true);
            }

            vm.StatusMessage = message;
            vm.IsError = isError;
            vm.Initialize(autoLogin, checkUpdate);
        }

        /// <summary>
        /// Always runs on the UI thread. When called from another thread, it re-enters itself
        /// through DispatcherService.Invoke.
        /// </summary>
        private void LoggedOut(object sender, Core.Messages.LoggedOutEventArgs e)
        {
            if (DispatcherService.CheckAccess())
            {
                // The stored progress is dropped so UpdateTray takes the no-progress branch and
                // shows a state based on the service's login status.
                _syncProgress = null;
                UpdateTray();

                string message = null;
                bool isError = false;

                // Any cause not listed here leaves the message null and isError false, so the
                // login page shows no status.
                switch (e.Cause)
                {
                    case LogoutCause.DeviceDissociated:
                        message = LocalizedStrings.DeviceDissociatedTextFormat.Format(new { SoftwareInfo.ProductName });
                        isError = true;
                        break;

                    // For payment default, a modal warning comes first, and the login page then
                    // also shows the suspension text as an error.
                    case LogoutCause.PaymentDefault:
                        ShowPaymentDefaultMessage();
                        message = LocalizedStrings.AccountSuspendedPaymentRequiredText;
                        isError = true;
                        break;

                    case LogoutCause.PasswordChanged:
                        message = LocalizedStrings.PasswordChangedText;
                        isError = true;
                        break;
                }

                // Auto-login is always off after a logout.
                bool autoLogin = false;
                GotoLogin(autoLogin, message, isError);
                WindowService.Restore();
                OnPropertyChanged(nameof(IsLoggedIn));
            }
            else
                DispatcherService.Invoke(() => LoggedOut(sender, e));
        }

        /// <summary>
        /// Sets the tray directly and leaves the stored progress alone, so a later UpdateTray call
        /// can still show it.
        /// </summary>
        private void ConnectionLost(object sender, Core.Messages.ConnectionLostEventArgs e)
        {
            TrayVisualState = "Offline";
            TrayToolTipGenerator = () => LocalizedStrings.ConnectionLostError + Environment.NewLine + LocalizedStrings.RetryingTooltip;
        }

        /// <summary>
        /// Recomputes the tray only while it still shows Offline, so a state set after the
        /// connection loss is not overwritten.
        /// </summary>
        private void ConnectionRestored(object sender, Core.Messages.ConnectionRestoredEventArgs e)
        {
            if (TrayVisualState == "Offline")
                UpdateTray();
        }

        /// <summary>
        /// Starts the notify-and-apply flow, passing the strategy below, which decides how the user
        /// is asked and how progress is shown.
        /// </summary>
        private static void UpdateAvailable(object sender, Core.Messages.UpdateAvailableEventArgs e)
        {
            UpdateHelper.NotifyAndApplyUpdateAsync(e.UpdateInfo, new PeriodicUpdateCheckFeedbackStrategy());
        }

        /// <summary>
        /// The message content is ignored; UpdateTray checks UpdateManager.IsDownloading, but only
        /// when no sync progress is stored.
        /// </summary>
        private void UpdateDownloadProgress(object sender, Core.Messages.UpdateDownloadProgressEventArgs message) =>
            UpdateTray();

        private void ExitRequired(object sender, Core.Messages.ExitRequiredEventArgs e) => Quit();

        private void FileIgnored(object sender, Core.Messages.FileIgnoredEventArgs e)
        {
            if (!e.SuppressNotification)
                NotificationService.Notify(e.Message, NotificationType.Warning);
        }

        /// <summary>
        /// Overwrites the flag on each message: it is true only for a new, non-null item, so a
        /// message about an existing item clears it.
        /// </summary>
        private void OnUnsyncedItem(object sender, Core.Messages.UnsyncedItemEventArgs e) =>
            HasUnreadNotifications = e.Item != null && e.IsNew;

        /// <summary>
        /// The credentials are copied back and Handled is set only when the user confirms;
        /// otherwise the arguments are left unchanged.
        /// </summary>
        private void ProxyCredentialsPrompt(object sender, Core.Messages.ProxyCredentialsPromptEventArgs e)
        {
            var vm = new ProxyCredentialsPromptViewModel(e);
            var result = DialogService.ShowDialog(vm);
            if (result == true)
            {
                e.UserName = vm.UserName;
                e.Password = vm.Password;
                e.Domain = vm.Domain;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Always marks the prompt as handled. A null dialog result counts as not importing, and
        /// the directory name and auto-import choice are copied back even when the user cancels.
        /// </summary>
        private void ImportMediaPrompt(object sender, Core.Messages.ImportMediaPromptEventArgs e)
        {
            var vm = new ImportMediaPromptViewModel();
            vm.TargetDirectoryName = e.TargetDirectoryName;
            vm.AutoImportOnDetect = e.AutoImportOnDetect;
            e.Import = DialogService.ShowDialog(vm) ?? false;
            e.TargetDirectoryName = vm.TargetDirectoryName;
            e.AutoImportOnDetect = vm.AutoImportOnDetect;
            e.Handled = true;
        }

        /// <summary>
        /// Only the Scanning state opens the non-modal progress window, which receives the same
        /// message arguments; other states do nothing here.
        /// </summary>
        private void FileImportProgress(object sender, Core.Messages.FileImportProgressEventArgs e)
        {
            if (e.State == Core.Messages.FileImportProgressState.Scanning)
            {
                var vm = new FileImportProgressViewModel(e);
                DialogService.Show(vm);
            }
        }

        private void ServerChangeNotification(object sender, Core.Messages.ServerChangeNotificationEventArgs e)
        {
            NotificationService.Notify(e.Text);
        }

        private void CrmNotificationReceived(object sender, Core.Messages.CrmNotificationEventArgs e)
        {
            // The notification carries a click action that opens the full message.
            NotificationService.Notify(LocalizedStrings.NewCrmMessage, NotificationType.Info, null, true, () => ShowCrmMessage(e.Notification), null, 12000);
        }

        /// <summary>
        /// The message is marked as read only after the dialog closes.
        /// </summary>
        private void ShowCrmMessage(CrmNotification notification)
        {
            var vm = new CrmMessageViewModel { Text = notification.Message };
            DialogService.ShowDialog(vm);
            SyncService.MarkCrmNotificationAsRead(notification);
        }

        private void StorageChanged(object sender, Core.Messages.StorageChangedEventArgs e)
        {
            // Updates the shared StorageInfo instance in place rather than replacing it.
            _storageInfo.Update(e.Storage);
        }

        private void FirstDeletion(object sender, Core.Messages.FirstDeletionEventArgs message)
        {
            string text = LocalizedStrings.RecycleBinInfoNotificationTextFormat.Format(new { SoftwareInfo.ProductName });
            NotificationService.Notify(text);
        }

        #endregion Private Methods

        #region Helper classes

        /// <summary>
        /// Tells the user about updates found by periodic checks. It gets its dialog and
        /// notification services from the ServiceLocator when it is constructed.
        /// </summary>
        private class PeriodicUpdateCheckFeedbackStrategy : IUpdateFeedbackStrategy
        {

            private readonly IDialogService _dialogService;

            private readonly INotificationService _notificationService;
            public PeriodicUpdateCheckFeedbackStrategy()
            {
                _dialogService = ServiceLocator.Instance.GetService<IDialogService>();
                _notificationService = ServiceLocator.Instance.GetService<INotificationService>();
            }

            /// <summary>
            /// With a null info, the result is false. For a forced update, the result is already
            /// true, and clicking the notification only opens the progress page. Otherwise, the
            /// task stays pending until the user answers the Yes/No question opened from the
            /// notification, or dismisses the notification, which counts as false.
            /// </summary>
            public Task<bool> PromptApplyUpdateAsync(SoftwareUpdateInfo info)
            {
                if (info == null)
                    return TaskHelper.FromResult(false);

                Action onActivated;
                Action onDismissed;
                Task<bool> task;

                if (info.ForceUpdate)
                {
                    onActivated = () => ShowProgressInSettings();
                    onDismissed = null;
                    task = TaskHelper.FromResult(true);
                }
                else
                {
                    var tcs = new TaskCompletionSource<bool>();
                    task = tcs.Task;
                    onActivated = () =>
                    {
                        var message = UpdateHelper.GetUpdateAvailableMessage(info, true);
                        if (_dialogService.ShowMessage(message, null, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            tcs.SetResult(true);
                        else
                            tcs.SetResult(false);
                    };
                    onDismissed = () => tcs.SetResult(false);
                }

                var notificationText = UpdateHelper.GetUpdateAvailableMessage(info, false);
                _notificationService.Notify(notificationText, NotificationType.Info, null, true, onActivated, onDismissed, 10000);
                return task;
            }

            /// <summary>
            /// Only non-forced updates jump to the settings page here; forced updates open it when
            /// their notification is clicked.
            /// </summary>
            public void ShowDownloadProgress(SoftwareUpdateInfo info)
            {
                if (!info.ForceUpdate)
                    ShowProgressInSettings();
            }

            /// <summary>
            /// Both the info and the message are only passed through: the message is shown as an
            /// error notification.
            /// </summary>
            public void ShowError(SoftwareUpdateInfo info, string message)
            {
                _notificationService.Notify(message, NotificationType.Error);
            }

            /// <summary>
            /// Does nothing when logged out. Otherwise it reuses the settings page if it is
            /// current, or navigates to a new one while keeping history. It then selects the first
            /// tab and restores the window.
            /// </summary>
            private static void ShowProgressInSettings()
            {
                if (ServiceLocator.Instance.GetService<ISyncService>().IsLoggedIn)
                {
                    var navigationService = ServiceLocator.Instance.GetService<INavigationService>();
                    var windowService = ServiceLocator.Instance.GetService<IWindowService>();

                    var settingsVm = navigationService.Current as SettingsViewModel;
                    if (settingsVm == null)
                        navigationService.NavigateTo(settingsVm = new SettingsViewModel(), true);

                    settingsVm.SelectedTabIndex = 0;
                    windowService.Restore();
                }
            }
        }

        #endregion Helper classes


        /// <summary>
        /// Assigning a new generator raises TrayToolTip, so the bound tooltip updates without other
        /// code having to raise it.
        /// </summary>
        public Func<string> TrayToolTipGenerator
        {
            get => _trayToolTipGenerator;
            set { _trayToolTipGenerator = value; OnPropertyChanged(nameof(TrayToolTip)); }
        }

        /// <summary>
        /// Reuses the events center window while it is alive and not closed, updating its tab
        /// selection and showing it again; otherwise it opens a new window and keeps only a weak
        /// reference to it.
        /// </summary>
        private void ShowEventsCenter()
        {
            var window = (IWindow)_eventsCenterWindowRef.Target;
            if (window != null && !window.IsClosed)
            {
                var vm = (EventsCenterViewModel)window.DataContext;
                // The unsynced-items tab is selected when there are unread notifications, both for
                // a reused window and for a new one.
                vm.IsUnsyncedItemsTabSelected = HasUnreadNotifications;
                window.Show();
                return;
            }

            var eventsCenter = new EventsCenterViewModel { IsUnsyncedItemsTabSelected = HasUnreadNotifications };
            window = DialogService.Show(eventsCenter);
            _eventsCenterWindowRef = new WeakReference(window);
        }

        /// <summary>
        /// Suspends sync while the full-sync flag is set. It resumes only if this method did the
        /// suspending and sync is still disabled afterwards, so sync that was already suspended
        /// stays suspended.
        /// </summary>
        private void ForceFullSync()
        {
            bool autoResume = false;
            bool syncEnabled = SyncService.IsSyncEnabled;
            if (syncEnabled)
            {
                SyncService.SuspendSync();
                autoResume = true;
            }

            SyncService.ForceFullNextSync();

            if (autoResume && !SyncService.IsSyncEnabled)
                SyncService.ResumeSync();
        }

        /// <summary>
        /// Does nothing when there is no previous version recorded. After a product rename, it
        /// explains the change and, where it fits, offers to rename the sync folder. It then
        /// refreshes the Favorites shortcut and clears the recorded version so this runs once.
        /// </summary>
        private void PerformPostUpdateActions()
        {
            var previousVer = UpdateManager.GetPreviousVersion();
            if (previousVer == null) return;

            if (previousVer.Name != SoftwareInfo.ProductName)
            {
                string promptMessage = LocalizedStrings.AppNameChangedTextFormat.Format(new { PreviousName = previousVer.Name, SoftwareInfo.ProductName });
                string newSyncFolderName = null;
                string lastSyncFolderName = null;
                if (!Settings.SyncFolder.IsNullOrEmpty())
                {
                    // The final separator is removed first; otherwise GetFileName would return an
                    // empty last segment.
                    lastSyncFolderName = Path.GetFileName(PathHelper.EnsureNoFinalSeparator(Settings.SyncFolder));
                    // The rename is offered when the last segment contains the old name (ignoring
                    // case) but isn't already RootFolderName. For example, a folder named "OldApp
                    // Sync" matches an old name "OldApp".
                    if (lastSyncFolderName.Contains(previousVer.Name, StringComparison.CurrentCultureIgnoreCase) &&
                        !lastSyncFolderName.Equals(SoftwareInfo.RootFolderName, StringComparison.CurrentCultureIgnoreCase))
                        newSyncFolderName = SoftwareInfo.RootFolderName;
                }

                var buttons = MessageBoxButton.OK;
                var icon = MessageBoxImage.Information;
                if (newSyncFolderName != null)
                {
                    buttons = MessageBoxButton.YesNo;
                    icon = MessageBoxImage.Question;
                    promptMessage += Environment.NewLine + Environment.NewLine + LocalizedStrings.AppNameChangedPromptChangeSyncFolderNameTextFormat.Format(new { lastSyncFolderName, newSyncFolderName });
                }

                // With the OK-only box the answer can't be Yes, so the rename happens only after
                // the Yes/No prompt.
                var answer = DialogService.ShowMessage(promptMessage, buttons: buttons, icon: icon);
                if (answer == MessageBoxResult.Yes)
                    RenameSyncFolderAfterAppNameChange();

                // Reads the setting after any rename, so the shortcut points at the new folder
                // when the move succeeded.
                if (!Settings.SyncFolder.IsNullOrEmpty())
                    ShellService.CreateShortcutInFavorites(Settings.SyncFolder);
            }

            UpdateManager.ClearPreviousVersion();
        }

        /// <summary>
        /// The target is a sibling of the current folder, named RootFolderName; if that is already
        /// the same path, nothing happens.
        /// </summary>
        private void RenameSyncFolderAfterAppNameChange()
        {
            string parentFolder = Path.GetDirectoryName(PathHelper.EnsureNoFinalSeparator(Settings.SyncFolder));
            string newSyncFolder = Path.Combine(parentFolder, SoftwareInfo.RootFolderName);
            if (!newSyncFolder.IsSamePathAs(Settings.SyncFolder))
            {
                // The move runs on a background task while a modal progress dialog follows it.
                var moveTask = TaskHelper.StartNew(() => SyncService.MoveSyncFolder(newSyncFolder));
                var progress = new ProgressViewModel(moveTask)
                {
                    Text = LocalizedStrings.MovingSyncFolderTextFormat.Format(new { SoftwareInfo.ProductName })
                };
                DialogService.ShowDialog(progress);

                try
                {
                    // Reading Result after the dialog closes rethrows a failed move; the catch
                    // below then shows an error and leaves the saved sync folder unchanged.
                    if (moveTask.Result)  // some files or folders could not be removed from the old folder
                    {
                        string text = LocalizedStrings.SomeFilesCouldntBeRemovedTextFormat.Format(new { SoftwareInfo.ProductName });
                        DialogService.ShowMessage(text, icon: MessageBoxImage.Information);
                    }

                    Settings.SyncFolder = newSyncFolder;
                    SettingsProvider.SaveSettings();
                }
                catch
                {
                    string text = LocalizedStrings.CantMoveSyncFolderTextFormat.Format(new { SoftwareInfo.ProductName });
                    DialogService.ShowMessage(text, icon: MessageBoxImage.Error);
                }
            }
        }

        #region IEventAware

        /// <summary>
        /// Passes the leaving check to the current page, which can cancel it through the arguments.
        /// </summary>
        public override void OnLeaving(CancelEventArgs e)
        {
            Current?.OnLeaving(e);
        }

        /// <summary>
        /// Tells the current page it is being left, when there is one.
        /// </summary>
        public override void OnLeave()
        {
            Current?.OnLeave();
        }

        #endregion IEventAware
    }
}
