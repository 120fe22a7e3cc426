/*
 * Keeps a local folder and a remote account in sync in both directions. Login prepares the
 * settings, the per-account database and the background pollers. ResumeSync runs PerformScan on a
 * long-running task: it compares server items, database rows and files on disk and queues sync
 * actions. ProcessQueue then runs those actions one at a time through PerformAction, which writes
 * each result back to the database. While sync is enabled, file-watcher events and server
 * directory-change notifications are also turned into actions through TryEnqueueAction. Several
 * threads share the status flags, _storageInfo and the per-change action counters, so Login must
 * come before ResumeSync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Core.Data;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using Telratro.Core.Messages;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Collections;
using Telratro.Utils.IO;
using Telratro.Utils.Text;
using Telratro.Utils.Threading;
using MessageErrorEventArgs = Telratro.Core.Messages.ErrorEventArgs;
using PathHelper = Telratro.Utils.IO.PathHelper;
using Path = Pri.LongPath.Path;

namespace Telratro.Business
{
    public partial class SyncService : ISyncService, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SyncService));

        /// <summary>
        /// Monitor that ProcessQueue holds while it fetches and runs each action. It is exposed
        /// through SyncLock, so other code holding it keeps the queue from starting the next
        /// action.
        /// </summary>
        private readonly object _syncLock;
        private readonly ISyncQueueManager _queueManager;
        private readonly ISyncClient _syncClient;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IDatabaseFactory _dbFactory;
        private readonly IFileSystem _fileSystem;
        private readonly IShellService _shell;
        private readonly ISystemService _system;
        /// <summary>
        /// Guarded by locking the list itself. InitFileWatchers adds the single watcher on the sync
        /// folder, ClearFileWatchers empties the list, and IgnoreFileChanges walks every entry.
        /// </summary>
        private readonly IList<IFileWatcher> _watchers;
        private readonly ShellRequestManager _shellRequestManager;
        /// <summary>
        /// Fires ServerNotificationTimerElapsed after a ten-second delay. ProcessServerChangeQueue
        /// restarts it after each batch of enqueued remote actions, so one notification can
        /// describe several batches gathered in _pendingServerNotifications.
        /// </summary>
        private readonly DelayTimer _serverNotificationTimer;
        /// <summary>
        /// Remote-change actions waiting to be announced to the user. Guarded by locking the list
        /// itself, filled by ProcessServerChangeQueue and drained by
        /// ServerNotificationTimerElapsed.
        /// </summary>
        private readonly IList<ISyncAction> _pendingServerNotifications;
        /// <summary>
        /// Built with a two-second delay and restarted by SyncClient_DirectoryChanged for every
        /// incoming batch. ProcessServerChangeQueue waits on it before taking queued changes.
        /// </summary>
        private readonly DelayedAutoResetEvent _serverChangeQueueEvent;
        /// <summary>
        /// Raw server directory changes waiting for ProcessServerChangeQueue. Every access locks
        /// the queue itself, because the client event and the processing task run on different
        /// threads.
        /// </summary>
        private readonly Queue<ServerDirectoryChange> _serverChangeQueue;
        /// <summary>
        /// Set only at the end of a successful Login and cleared by Logout or by the finally block
        /// of an abandoned Login.
        /// </summary>
        private bool _isLoggedIn;
        /// <summary>
        /// True while SuspendSync runs. PerformScan, both analyses and the enumerators check it
        /// between items and return early or empty when it is set.
        /// </summary>
        private bool _isSyncStopping;
        /// <summary>
        /// True from ResumeSync until the scan continuation finishes. SuspendSync spins until it
        /// clears, and ResumeSync uses it to refuse a second concurrent start.
        /// </summary>
        private bool _isSyncStarting;
        private bool _isSyncEnabled;
        /// <summary>
        /// Raised for the duration of MoveSyncFolder. While it is set, both CanResumeSync and
        /// CanSuspendSync report false.
        /// </summary>
        private bool _isSyncBlocked;
        /// <summary>
        /// Guard so that only one PerformScan runs at a time. A second call returns false at once.
        /// ProcessQueue also reads it to choose between the Analyzing and Idle status when the
        /// queue empties.
        /// </summary>
        private bool _analyzing;
        private StorageInfo _storageInfo;
        /// <summary>
        /// Number of full-sync actions not yet finished. PerformScan sets it after a full scan and
        /// DecrementActionCount counts it down. Reaching zero records the date of the last full
        /// synchronization.
        /// </summary>
        private int _fullSyncActionCount;
        /// <summary>
        /// Sticky flag set by LogUnsyncedItem for NotEnoughSpace or QuotaExceeded failures.
        /// UpdateStorageInfo or RefreshStorageInfo clears it and starts a rescan once used space
        /// drops and the quota is no longer exceeded.
        /// </summary>
        private bool _hasQuotaRelatedFailures;
        private Task _queueTask;
        /// <summary>
        /// Loop condition of ProcessQueue. StopQueueProcessing clears it before waiting for the
        /// task.
        /// </summary>
        private bool _processQueue;
        private Task _serverChangeQueueTask;
        /// <summary>
        /// Loop condition of ProcessServerChangeQueue. StopProcessingServerChanges clears it before
        /// waiting for the task.
        /// </summary>
        private bool _processServerChangeQueue;
        /// <summary>
        /// High-water mark of server change ids. PerformScan sets it from the account's
        /// LastChangeId and ProcessServerChangeQueue moves it forward, so queued changes with an id
        /// at or below it are dropped.
        /// </summary>
        private long _lastSeenChangeId;
        private bool _displayRenameDirectory;
        private bool _isLoggingOut;
        private AccountInfo _accountInfo;
        private Account _account;
        /// <summary>
        /// Together with _lastUnsyncedCause, lets LogUnsyncedItem flag a failure that repeats with
        /// the same cause within one minute. Starting from DateTime.MinValue keeps the first
        /// failure from counting as a repeat.
        /// </summary>
        private DateTime _lastUnsyncedTimeUtc;
        private UnsyncedCause _lastUnsyncedCause;
        /// <summary>
        /// Serializes LogUnsyncedItem, which actions, scans and file checks can reach from
        /// different threads.
        /// </summary>
        private readonly object _unsyncedItemLock;
        /// <summary>
        /// Cancels the loop started by StartWatchingCrmNotifications. Each start creates a fresh
        /// source, and the loop keeps the token it captured.
        /// </summary>
        private CancellationTokenSource _crmNotificationPollingCancellationSource;
        private CancellationTokenSource _storagePollingCancellationSource;

        public bool DisplayRenameDirectory => _displayRenameDirectory;

        /// <summary>
        /// All collaborators come from Core.Services. The account-level client events are
        /// subscribed here for the lifetime of the instance, while DirectoryChanged is attached
        /// only between Login and Logout.
        /// </summary>
        public SyncService()
        {
            _syncLock = new object();
            _watchers = new List<IFileWatcher>();
            _shellRequestManager = new ShellRequestManager();
            _pendingServerNotifications = new List<ISyncAction>();
            // A minimal UTC time, so the one-minute repeat test in LogUnsyncedItem fails until a
            // real failure sets this field.
            _lastUnsyncedTimeUtc = DateTime.MinValue.ToUniversalTime();
            _unsyncedItemLock = new object();
            _fileSystem = Core.Services.FileSystem;
            _settingsProvider = Core.Services.SettingsProvider;
            _dbFactory = Core.Services.DbFactory;
            _queueManager = Core.Services.QueueManager;
            _syncClient = Core.Services.SyncClient;
            _shell = Core.Services.Shell;
            _system = Core.Services.System;
            _serverChangeQueue = new Queue<ServerDirectoryChange>();
            // The two-second delay lets bursts of server notifications pile up in
            // _serverChangeQueue before ProcessServerChangeQueue analyzes them together.
            _serverChangeQueueEvent = new DelayedAutoResetEvent(TimeSpan.FromSeconds(2));

            // Dissociation, password change and payment default each lead to Logout with a
            // matching cause. Connection events are only forwarded as messages.
            _syncClient.DeviceDissociated += SyncClient_DeviceDissociated;
            _syncClient.PasswordChanged += SyncClient_PasswordChanged;
            _syncClient.PaymentDefault += SyncClient_PaymentDefault;
            _syncClient.ConnectionLost += SyncClient_ConnectionLost;
            _syncClient.ConnectionRestored += SyncClient_ConnectionRestored;

            _serverNotificationTimer = new DelayTimer(ServerNotificationTimerElapsed, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Logs in to the account.
        /// </summary>
        /// <param name="email">The email of the account to use.</param>
        /// <param name="password">The password to use</param>
        /// <param name="interactive">Determines whether the log-in prompt can use the UI</param>
        /// <exception cref="NoInternetConnectionException">If there is no Internet connection.</exception>
        /// <exception cref="AuthenticationException">If the authentication failed.</exception>
        /// <exception cref="ComponentVersionException">If the local or remote components are outdated and must be upgraded.</exception>
        /// <exception cref="UnauthorizedVersionException">If the local or remote components are blacklisted and must be upgraded.</exception>
        public void Login(string email, string password, bool interactive)
        {
            // Login runs in two stages. The first calls the server and fetches storage info, and
            // on failure it only logs and rethrows. The second sets up the local state and can
            // abandon the login through performedLogout.
            _log.InfoFormat("Logging in with email '{0}'...", email);

            try
            {
                _accountInfo = _syncClient.Login(email, password, interactive);
                _account = _syncClient.GetAccount();
                // Storage comes from the fresh account info without allowing a rescan. If no
                // storage info existed before and this refresh fails, RefreshStorageInfo rethrows
                // and the login stops here.
                RefreshStorageInfo(_accountInfo, false);
            }
            catch (Exception ex)
            {
                _log.Error("Error logging in", ex);
                throw;
            }

            // Set on the paths that abandon the login: payment default, or the user declining a
            // folder or key prompt. The finally block then logs the client out. Other exceptions
            // in this stage leave the flag false.
            bool performedLogout = false;
            try
            {
                // An account with a payment due is refused right after authentication. The
                // exception is rethrown to the caller after the client session is closed.
                if (_accountInfo.PaymentRequired)
                {
                    performedLogout = true;
                    throw new PaymentDefaultException();
                }

                // Collects whether the sync state must start over: a folder or key was newly
                // chosen, or the folder had to be created. InitDatabase receives it as its reset
                // argument. EnsureValidSyncFolder returns false only when the user leaves the
                // folder prompt unanswered or empty.
                bool resetSync = false;

                // Install
                if (!EnsureValidSyncFolder(ref resetSync, out string syncFolderPath))
                {
                    performedLogout = true;
                    return;
                }

                // Returns false when the user dismisses the security choice or passphrase prompt.
                // The login then ends with no database opened.
                if (!EnsureValidEncryptionKey(_accountInfo.SecurityType, ref resetSync, out string resolvedEncryptionKey))
                {
                    performedLogout = true;
                    return;
                }

                var settings = _settingsProvider.Settings;

                // Settings are written only when one of the five stored values differs from this
                // login, so a repeated login with unchanged data does not rewrite them.
                if (email != settings.Email || password != settings.Password ||
                    syncFolderPath != settings.SyncFolder || resolvedEncryptionKey != settings.EncryptionKey ||
                    _accountInfo.UserId != settings.UserId)
                {
                    settings.Email = email;
                    settings.Password = password;
                    settings.SyncFolder = syncFolderPath;
                    settings.EncryptionKey = resolvedEncryptionKey;
                    settings.UserId = _accountInfo.UserId;
                    _settingsProvider.SaveSettings();
                }

                // The database must exist before the icon repair and the status cache below,
                // because both read items from it.
                InitDatabase(email, resetSync);

                CheckAndFixIconsAfterMigration();
                InitItemStatusCache();

                _shell.NotifySettingsChanged();

                _log.Debug("Login successful");

                // The flag is raised before the pollers and the server listener start, so work
                // they trigger sees the user as logged in.
                _isLoggedIn = true;

                // The first notification check is delayed by one minute. Storage is then polled
                // every two minutes, and server directory changes are pushed through
                // SyncClient_DirectoryChanged.
                StartWatchingCrmNotifications();
                StartStoragePolling();
                StartListeningToServerChanges();
            }
            catch (Exception ex)
            {
                _log.Error("An error occurred during login", ex);
                throw;
            }
            finally
            {
                // If login process was interrupted, make sure to properly logout
                if (performedLogout)
                {
                    // Only the server session and the flag are reset. Settings already saved in
                    // this call stay in place.
                    _syncClient.Logout();
                    _isLoggedIn = false;
                }
            }
        }
        
        /// <summary>
        /// Logs out the current account.
        /// </summary>
        public void Logout()
        {
            Logout(LogoutCause.UserInitiated);
        }

        /// <summary>
        /// Logs out the current account.
        /// </summary>
        /// <param name="cause">The logout cause.</param>
        private void Logout(LogoutCause cause)
        {
            try
            {
                // While this flag is set, the spin wait in SuspendSync stops waiting for
                // _isSyncStarting. This keeps a logout triggered during a starting scan from
                // blocking on it.
                _isLoggingOut = true;

                _log.Info("Logging out");

                // Teardown runs only for a live session and in this order: suspend sync (queue,
                // watchers, server-change task), stop the server listener, stop both pollers, end
                // the client session, then close database connections.
                if (_isLoggedIn)
                {
                    SuspendSync();

                    StopListeningToServerChanges();
                    StopStoragePolling();
                    StopWatchingCrmNotifications();

                    _syncClient.Logout();
                    _dbFactory.CloseAllConnections();
                }

                // DeviceDissociated and AccountUnlinked wipe the password, key, folder and
                // database. PasswordChanged clears only the password. Every other cause keeps the
                // stored settings.
                switch (cause)
                {
                    case LogoutCause.DeviceDissociated:
                    case LogoutCause.AccountUnlinked:
                        {
                            // Reset credentials, but keep the email: it is shown on the login form
                            var settings = _settingsProvider.Settings;
                            settings.Password = null;

                            settings.EncryptionKey = null;
                            settings.SyncFolder = null;
                            _settingsProvider.SaveSettings();

                            // Reset sync database
                            try
                            {
                                // A failed reset is only logged, so the logout still completes and
                                // posts LoggedOutEventArgs.
                                using (var db = _dbFactory.GetSyncDatabase())
                                {
                                    db.Reset();
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Error("Error resetting database", ex);
                            }
                            break;
                        }
                    case LogoutCause.PasswordChanged:
                        _settingsProvider.Settings.Password = null;
                        _settingsProvider.SaveSettings();
                        break;
                }

                _isLoggedIn = false;
                _accountInfo = null;

                // Subscribers get the event after the login flag and account info are cleared, so
                // they already see the logged-out state.
                OnLoggedOut(cause);
                _log.Info("Logged out");
            }
            finally
            {
                _isLoggingOut = false;
            }
        }

        /// <summary>
        /// Determines whether the user is currently logged-in.
        /// </summary>
        /// <returns>true if the user is logged-in, false otherwise</returns>
        public bool IsLoggedIn => _isLoggedIn;

        /// <summary>
        /// Gets the name of the user currently logged-in.
        /// </summary>
        public string LoggedInUserName => _accountInfo == null ? null : _accountInfo.UserName;

        /// <summary>
        /// Gets the email of the user currently logged-in.
        /// </summary>
        public string LoggedInUserEmail => _accountInfo == null ? null : _accountInfo.UserMail;

        /// <summary>
        /// Creates an account.
        /// </summary>
        /// <param name="info">The account creation info.</param>
        /// <exception cref="NoInternetConnectionException">If there is no Internet connection.</exception>
        /// <exception cref="AccountAlreadyExistsException">If the specified email already matches an account.</exception>
        /// <exception cref="AccountCreationException">If the account creation failed</exception>
        public void CreateAccount(AccountCreationInfo info)
        {
            // The log line lists the names, email, account type, company and line of business of
            // the new account. Any client failure is logged and rethrown.
            _log.InfoFormat("Creating account (LastName = '{0}', FirstName = '{1}', Email = '{2}', AccountType = {3}, Company = '{4}', LineOfBusiness = '{5}')",
                info.LastName, info.FirstName, info.Email, info.AccountType, info.Company, info.LineOfBusiness);

            try
            {
                _syncClient.CreateAccount(info);
                _log.Debug("Account successfully created");
            }
            catch (Exception ex)
            {
                _log.Error("Error creating account", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the account information.
        /// </summary>
        public AccountInfo AccountInfo => _accountInfo;

        /// <summary>
        /// Gets the account.
        /// </summary>
        public Account Account => _account;

        /// <summary>
        /// Sets the security parameters of the account.
        /// </summary>
        /// <param name="securityType">The security type.</param>
        /// <param name="passPhrase">The passphrase.</param>
        /// <exception cref="ArgumentException">If the provided security settings are not valid.</exception>
        /// <exception cref="WrongPassphraseException">If the manual passphrase is incorrect.</exception>
        public void SetAccountSecurity(SecurityType securityType, string passPhrase)
        {
            // Validation happens before any server call. None is always rejected, and Manual needs
            // a non-empty passphrase. Auto discards any given passphrase, so (Auto, "abc") sends
            // null.
            if (securityType == SecurityType.None)
            {
                throw new ArgumentException("securityType cannot be None");
            }

            if (securityType == SecurityType.Manual && passPhrase.IsNullOrEmpty())
            {
                throw new ArgumentException("passPhrase cannot be null or empty if securityType is Manual");
            }

            if (securityType == SecurityType.Auto)
            {
                passPhrase = null;
            }

            _syncClient.SetAccountSecurity(securityType, passPhrase);
        }

        /// <summary>
        /// Sets the passphrase used to access the account.
        /// </summary>
        /// <param name="passPhrase">The passphrase.</param>
        /// <exception cref="ArgumentException">If the passphrase is null or empty.</exception>
        public void SetPassPhrase(string passPhrase)
        {
            // Used by TrySetPassphrase during login. A wrong passphrase surfaces as
            // WrongPassphraseException from the client.
            if (passPhrase.IsNullOrEmpty())
            {
                throw new ArgumentException("passPhrase cannot be null or empty");
            }

            _syncClient.SetPassPhrase(passPhrase);
        }

        /// <summary>
        /// Unlinks the current device.
        /// </summary>
        public void UnlinkDevice()
        {
            try
            {
                _log.Info("Unlinking device");
                
                // The server unlink comes first. Only if it succeeds does the local logout with
                // AccountUnlinked wipe the credentials and reset the database. A failure leaves
                // the session as it was.
                _syncClient.UnlinkDevice();
                Logout(LogoutCause.AccountUnlinked);

                _log.Info("Device is unlinked");
            }
            catch (Exception ex)
            {
                _log.Error("Error unlinking device", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the account web access URL for the current installation.
        /// </summary>
        public string GetWebAccessUrl()
        {
            // Logged in, the address comes from the client. Otherwise it is the server address
            // stored in the settings.
            if (IsLoggedIn)
            {
                return _syncClient.GetWebAccessUrl();
            }

            return _settingsProvider.Settings.ActualServerUri;
        }

        /// <summary>
        /// Resend account activation email
        /// </summary>
        public void ResendActivationEmail(string relativeUri)
        {
            _syncClient.ResendValidationEmail(relativeUri);
        }
        
        /// <summary>
        /// Gets a value indicating whether the user can resume synchronization.
        /// </summary>
        /// <value>
        /// <c>true</c> if synchronization can be resumed; otherwise, <c>false</c>.
        /// </value>
        public bool CanResumeSync => _isLoggedIn && (!_isSyncEnabled && !_isSyncStopping && !_isSyncStarting && !_isSyncBlocked);

        /// <summary>
        /// Gets a value indicating whether the user can suspend synchronization.
        /// </summary>
        /// <value>
        /// <c>true</c> if synchronization can be suspended; otherwise, <c>false</c>.
        /// </value>
        public bool CanSuspendSync => _isLoggedIn && ((_isSyncEnabled || _isSyncStarting) && !_isSyncStopping && !_isSyncBlocked);

        /// <summary>
        /// Gets a value indicating whether synchronization is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if synchronization is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsSyncEnabled => _isSyncEnabled;

        /// <summary>
        /// Resumes paused synchronization.
        /// </summary>
        public void ResumeSync()
        {
            // ResumeSync is a no-op while sync is enabled or already starting. Otherwise it flags
            // the start and runs the scan on a long-running task. CanResumeSync and CanSuspendSync
            // read the same flags: for example, logged in, not enabled, and none of starting,
            // stopping or blocked means resume is allowed.
            _log.Debug("Entering ResumeSync");

            if (_isSyncEnabled || _isSyncStarting)
            {
                _log.Debug("Leaving ResumeSync");
                return;
            }

            _isSyncStarting = true;
            _log.Info("Resuming synchronization");

            // Before scanning, the task reloads account info: PerformScan uses its LastChangeId as
            // the new high-water mark. Storage info is refreshed and posted without a rescan. The
            // task result is PerformScan's return value.
            TaskHelper.StartNew(() =>
                                    {
                                        _accountInfo = _syncClient.GetAccountInfo();
                                        RefreshStorageInfo(_accountInfo, false);
                                        Messenger.Default.Post(this, new StorageChangedEventArgs(_storageInfo));
                                        return PerformScan();
                                    }, "Scan", TaskCreationOptions.LongRunning)
                    .ContinueWith(t =>
                                      {
                                          _log.Debug("Entering PerformScan continuation");

                                          // Clearing the flag first releases a SuspendSync that is
                                          // spinning on it, whichever branch follows.
                                          _isSyncStarting = false;

                                          // A faulted scan leaves sync disabled with an empty
                                          // queue and no pending full-sync count. The Error status
                                          // is posted only if the user is still logged in.
                                          if (t.IsFaulted)
                                          {
                                              _isSyncEnabled = false;
                                              _queueManager.Clear();
                                              _fullSyncActionCount = 0;
                                              
                                              if (t.Exception != null)
                                              {
                                                  _log.Error("Error during initial scan", t.Exception);
                                                  if (_isLoggedIn)
                                                  {
                                                      Messenger.Default.Post(this, new SyncProgressEventArgs(SyncStatus.Error));
                                                  }
                                              }
                                          }
                                          else if (t.Result && !_isSyncStopping)
                                          {
                                              StartQueueProcessing();
                                              StartRealTimeSync();
                                              _isSyncEnabled = true;
                                          }
                                          else
                                          {
                                              // Reached when PerformScan returned false (another
                                              // scan running, or a stop requested) or when a stop
                                              // began after it returned.
                                              _isSyncEnabled = false;
                                              lock (_queueManager)
                                              {
                                                  _queueManager.Clear();
                                              }
                                              _fullSyncActionCount = 0;
                                              if (_isLoggedIn)
                                              {
                                                  Messenger.Default.Post(this, new SyncProgressEventArgs(SyncStatus.Suspended));
                                              }
                                          }

                                          _log.Debug("Leaving PerformScan continuation");
                                      }, TaskScheduler.Default);

            _log.Debug("Leaving ResumeSync");
        }

        /// <summary>
        /// Suspends synchronization.
        /// </summary>
        public void SuspendSync()
        {
            // SuspendSync returns at once when sync is neither enabled nor starting, or when
            // another suspension is already running.
            _log.Debug("Entering SuspendSync");

            if (!_isSyncEnabled && !_isSyncStarting)
            {
                _log.Debug("Leaving SuspendSync");
                return;
            }

            if (_isSyncStopping)
            {
                _log.Debug("Leaving SuspendSync");
                return;
            }

            _log.Info("Suspending synchronization");

            try
            {
                // Setting the stop flag first makes a running scan abandon its work. The spin then
                // waits for the ResumeSync continuation to clear _isSyncStarting, unless a logout
                // is in progress.
                _isSyncStopping = true;
                var sw = new SpinWait();
                while (_isSyncStarting && !_isLoggingOut)
                {
                    sw.SpinOnce();                        
                }

                // Queue processing is stopped first: this cancels the current transfer and waits
                // for the queue task. Then the watchers and the server-change task stop, and any
                // leftover actions and the full-sync count are discarded.
                StopQueueProcessing();
                StopRealTimeSync();
                _queueManager.Clear();
                _fullSyncActionCount = 0;
                _isSyncEnabled = false;
                Messenger.Default.Post(this, new SyncProgressEventArgs(SyncStatus.Suspended));
            }
            finally
            {
                // Reset in finally, so CanResumeSync becomes true again even if a step above
                // throws.
                _isSyncStopping = false;
            }

            _log.Debug("Synchronization suspended");
            _log.Debug("Leaving SuspendSync");
        }

        /// <summary>
        /// Notifies the sync service that the settings have changed.
        /// </summary>
        public void NotifySettingsChanged()
        {
            _syncClient.NotifySettingsChanged();
        }

        /// <summary>
        /// Gets the access link for the item at the specified path.
        /// </summary>
        /// <param name="path">The local path.</param>
        public string GetAccessLink(string path)
        {
            // The local path is turned into a path relative to the sync folder. A path with no
            // database row returns null without any server call.
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            string relPath = PathHelper.GetRelativePath(path, _settingsProvider.Settings.SyncFolder);
            SyncItem item = db.Items.GetByPath(relPath);
            if (item == null)
            {
                return null;
            }
            return _syncClient.GetAccessLink(item.Id);
        }

        /// <summary>
        /// Gets the actual storage space used.
        /// </summary>
        public StorageInfo GetStorageInfo()
        {
            // Returns the cached value that RefreshStorageInfo and UpdateStorageInfo maintain. No
            // server call is made.
            return _storageInfo;
        }

        /// <summary>
        /// Check whether the specified proxy is valid.
        /// </summary>
        /// <param name="hostName">Name of the host.</param>
        /// <param name="port">The port.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <param name="domain">The domain name of the user</param>
        /// <returns>True if the proxy seems to be valid, false otherwise.</returns>
        public bool CheckProxy(string hostName, int port, string userName, string password, string domain)
        {
            return _syncClient.CheckProxy(hostName, port, userName, password, domain);
        }

        /// <summary>
        /// Gets a value indicating whether there are unread notifications.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if there are unread notifications; otherwise, <c>false</c>.
        /// </value>
        public bool HasUnreadNotifications => _dbFactory.GetSyncDatabase().UnsyncedItems.UnreadCount > 0;

        /// <summary>
        /// Gets the unsynced items.
        /// </summary>
        /// <returns>The collection of unsynced items.</returns>
        public IEnumerable<UnsyncedItem> GetUnsyncedItems()
        {
            // The database collection is returned as is, so its contents are read when the caller
            // enumerates it.
            return _dbFactory.GetSyncDatabase().UnsyncedItems;
        }

        /// <summary>
        /// Marks the notifications as read.
        /// </summary>
        public void MarkNotificationsAsRead()
        {
            _dbFactory.GetSyncDatabase().UnsyncedItems.MarkAllAsRead();

            // A null item with no alert tells listeners to refresh their unread state after every
            // entry was marked read.
            Messenger.Default.Post(this, new UnsyncedItemEventArgs(null, false));
        }

        /// <summary>
        /// Counts the history entries that match the search text, so callers can page through
        /// SearchOperationHistory.
        /// </summary>
        public int CountOperationHistory(string searchText)
        {
            return _dbFactory.GetSyncDatabase().OperationHistory.Count(searchText);
        }

        /// <summary>
        /// By default returns the first page of up to 100 entries, starting at index 0.
        /// </summary>
        public IEnumerable<HistoryEntry> SearchOperationHistory(string searchText, string sortColumns, int start = 0, int count = 100)
        {
            return _dbFactory.GetSyncDatabase().OperationHistory.Search(searchText, sortColumns, start, count);
        }

        /// <summary>
        /// Moves the sync folder to another location, updates the local database paths, and notifies the host service.
        /// </summary>
        /// <param name="newSyncFolder">The new sync folder path.</param>
        /// <exception cref="Exception">If the folder could not be moved.</exception>
        /// <returns>True if some files could not be removed from the old location, false otherwise.</returns>
        public bool MoveSyncFolder(string newSyncFolder)
        {
            // The old path comes from the settings. The return value reports a partial move, where
            // the new location is complete but some files could not be removed from the old one.
            string oldPath = _settingsProvider.Settings.SyncFolder;
            _log.InfoFormat("Moving sync directory from '{0}' to '{1}'", oldPath, newSyncFolder);

            try
            {
                // Blocking sync control for the duration of the move keeps the user from resuming
                // or suspending while files move. The finally block lifts the block even if the
                // move throws.
                _isSyncBlocked = true;
                IDirectoryItem oldSyncFolder = _fileSystem.GetDirectory(oldPath);
                bool partialMove = oldSyncFolder.MoveWithRollback(newSyncFolder);
                try
                {
                    // A failure to create the favorites shortcut is only logged, so it does not
                    // turn a completed move into an error.
                    _shell.CreateShortcutInFavorites(newSyncFolder);
                }
                catch (Exception ex)
                {
                    _log.Error("Error creating shortcut to sync folder", ex);
                }

                _log.InfoFormat("Successfully moved sync directory from '{0}' to '{1}'", oldPath, newSyncFolder);
                if (partialMove)
                {
                    _log.InfoFormat("Some files could not be removed from the old location and must be removed manually");
                }

                _shell.NotifySettingsChanged();
                return partialMove;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to move sync directory", ex);
                throw;
            }
            finally
            {
                _isSyncBlocked = false;
            }
        }

        /// <summary>
        /// Sends the sync directory to a friend.
        /// </summary>
        /// <param name="friendEmail">The email of the friend.</param>
        /// <param name="message">The message.</param>
        public void SendToFriend(string friendEmail, string message)
        {
            // Client failures are logged and rethrown to the caller.
            try
            {
                _syncClient.SendToFriend(friendEmail, message);
            }
            catch (Exception ex)
            {
                _log.Error("Error sending to a friend", ex);
                throw;
            }
        }

        /// <summary>
        /// Shares one or more items by email.
        /// </summary>
        /// <param name="recipients">The recipients.</param>
        /// <param name="title">The object.</param>
        /// <param name="message">The message.</param>
        /// <param name="items">The items.</param>
        /// <param name="secure">if set to <c>true</c> the share is secure.</param>
        /// <param name="password">The password.</param>
        /// <param name="isSharedFolder">if set to <c>true</c> the share is a shared folder.</param>
        /// <param name="notify">if set to <c>true</c> the share is notify.</param>
        public void ShareByEmail(IEnumerable<Contact> recipients, string title, string message, IList<SyncItem> items, bool secure, string password, bool isSharedFolder, bool notify)
        {
            // Contacts are copied into share recipients, and the shared items are sent by id.
            // isSharedFolder is sent as the share's writable flag.
            var creationInfo = new EmailShareCreationInfo
                                   {
                                       Title = title,
                                       Body = message,
                                       Recipients = recipients.Select(r => new ShareRecipient
                                                                               {
                                                                                   Email = r.Email,
                                                                                   FirstName = r.FirstName,
                                                                                   LastName = r.LastName
                                                                               }).ToArray(),
                                       ItemIds = items.Select(i => i.Id).ToList(),
                                       IsSecured = secure,
                                       Password = password,
                                       IsWritable = isSharedFolder,
                                       Notify = notify
                                   };
            _syncClient.ShareByEmail(creationInfo);

            // Only after the server call returns are directories among the items marked as
            // writable shares in the database. Files in the list are left unchanged.
            if (isSharedFolder)
            {
                foreach (SyncItem item in items)
                {
                    if (item.IsDirectory)
                    {
                        item.IsWritableShare = true;
                        _dbFactory.GetSyncDatabase().Items.Update(item);
                    }
                }
            }
        }

        /// <summary>
        /// Shares the specified files by link.
        /// </summary>
        /// <param name="files">The list of files.</param>
        /// <returns>The URL of the link.</returns>
        public string ShareByLink(IList<string> files)
        {
            // Each full path is made relative to the sync folder and looked up in the database.
            // Paths with no row are dropped without error: for two files of which only one is
            // known, a single id is sent.
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            IEnumerable<long> itemIds = files
                .Select(path => new
                                    {
                                        fullPath = path,
                                        relativePath = PathHelper.GetRelativePath(path, _settingsProvider.Settings.SyncFolder)
                                    })
                .Select(a => new
                                 {
                                     a.fullPath,
                                     a.relativePath,
                                     item = db.Items.GetByPath(a.relativePath)
                                 })
                .Where(a => a.item != null)
                .Select(a => a.item.Id);
            // itemIds is a lazy query, so the database lookups run when the client enumerates it.
            return _syncClient.ShareByLink(itemIds);
        }

        /// <summary>
        /// Searches the service for a contact by email or name.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <returns>The found contacts.</returns>
        public IList<Contact> SearchContacts(string searchText)
        {
            return _syncClient.SearchContacts(searchText);
        }

        /// <summary>
        /// Forces a full scan on next sync.
        /// </summary>
        public void ForceFullNextSync()
        {
            // PerformScan chooses a full sync when the stored last seen change id or last full
            // sync date is missing, or when that date is older than seven days. This resets that
            // stored record.
            using (var db = _dbFactory.GetSyncDatabase())
            {
                db.SyncInfo.Reset();
            }
        }

        /// <summary>
        /// Empties the recycle bin.
        /// </summary>
        public void EmptyRecycleBin()
        {
            try
            {
                _syncClient.EmptyRecycleBin();
                // Emptying the bin frees space, so the refresh may start a rescan that retries
                // quota-related failures.
                RefreshStorageInfo(null, true);
            }
            catch (Exception ex)
            {
                _log.Error("Error emptying recycle bin", ex);
                throw;
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            // Only the shell request manager and the notification timer are disposed here.
            _shellRequestManager.Dispose();
            _serverNotificationTimer.Dispose();
        }

        /// <summary>
        /// Exposes the same monitor that ProcessQueue takes around each action.
        /// </summary>
        public object SyncLock => _syncLock;

        /// <summary>
        /// The factory receives the account email before the database is created or upgraded. The
        /// reset flag passes on Login's resetSync decision.
        /// </summary>
        private void InitDatabase(string email, bool reset)
        {
            try
            {
                _log.Debug("Initializing database");

                _dbFactory.Email = email;
                _dbFactory.CreateOrUpgradeDatabase(reset);
            }
            catch (Exception ex)
            {
                _log.Error("Error initializing database", ex);
                throw;
            }
        }

        /// <summary>
        /// Real-time sync pairs the local watcher with the server-change processing task.
        /// ResumeSync starts both only after a successful scan.
        /// </summary>
        private void StartRealTimeSync()
        {
            _log.Debug("Starting real time sync");
            InitFileWatchers();
            StartProcessingServerChanges();
            _log.Debug("Real time sync started");
        }

        /// <summary>
        /// Watchers are removed before the server-change task is waited on, so no new local actions
        /// appear during shutdown.
        /// </summary>
        private void StopRealTimeSync()
        {
            _log.Debug("Stopping real time sync");
            ClearFileWatchers();
            StopProcessingServerChanges();
            _log.Debug("Real time sync stopped");
        }

        /// <summary>
        /// One watcher covers the whole sync folder. Handlers are attached before Start, so the
        /// first events are not lost.
        /// </summary>
        private void InitFileWatchers()
        {
            lock (_watchers)
            {
                // Local file watching
                IFileWatcher watcher = _fileSystem.CreateWatcher(_settingsProvider.Settings.SyncFolder);
                SubscribeToWatcher(watcher);
                watcher.Start();

                _watchers.Add(watcher);
            }
        }

        private void ClearFileWatchers()
        {
            // Each watcher is unsubscribed before disposal, and the list is emptied so
            // IgnoreFileChanges no longer reaches it.
            lock (_watchers)
            {
                foreach (IFileWatcher watcher in _watchers)
                {
                    UnsubscribeFromWatcher(watcher);
                    watcher.Dispose();
                }

                _watchers.Clear();
            }
        }

        /// <summary>
        /// The handler is attached before the client starts listening, so early notifications reach
        /// the queue. Stopping runs the same two steps in reverse.
        /// </summary>
        private void StartListeningToServerChanges()
        {
            _syncClient.DirectoryChanged += SyncClient_DirectoryChanged;
            _syncClient.StartListeningToServerChanges();
        }

        private void StopListeningToServerChanges()
        {
            _syncClient.StopListeningToServerChanges();
            _syncClient.DirectoryChanged -= SyncClient_DirectoryChanged;
        }

        private void SubscribeToWatcher(IFileWatcher watcher)
        {
            watcher.FileCreated += FileCreated;
            watcher.FileDeleted += FileDeleted;
            watcher.FileModified += FileModified;
            watcher.FileRenamed += FileRenamed;
        }

        private void UnsubscribeFromWatcher(IFileWatcher watcher)
        {
            watcher.FileCreated -= FileCreated;
            watcher.FileDeleted -= FileDeleted;
            watcher.FileModified -= FileModified;
            watcher.FileRenamed -= FileRenamed;
        }

        /// <summary>
        /// Runs on the client's thread and only buffers the changes. Restarting the delayed event
        /// wakes ProcessServerChangeQueue about two seconds after the last batch, so a burst is
        /// analyzed at once.
        /// </summary>
        private void SyncClient_DirectoryChanged(object sender, DirectoryChangedEventArgs e)
        {
            lock (_serverChangeQueue)
            {
                foreach (var change in e.Changes)
                {
                    _serverChangeQueue.Enqueue(change);
                }

                _serverChangeQueueEvent.Restart();
            }

            e.Handled = true;
        }
        
        private void StartProcessingServerChanges()
        {
            _log.Debug("Starting server change queue processing");

            // The flag is raised before the task starts, so the loop condition is true on its
            // first check.
            _processServerChangeQueue = true;
            _serverChangeQueueTask = TaskHelper.StartNew(ProcessServerChangeQueue, "Server changes processing", TaskCreationOptions.LongRunning);

            _log.Debug("Started server change queue processing");
        }

        private void StopProcessingServerChanges()
        {
            _log.Debug("Stopping server change queue processing");

            _processServerChangeQueue = false;
            // The Wait is skipped when the caller is the server-change task itself, because a task
            // waiting on itself would never finish.
            if (_serverChangeQueueTask != null && _serverChangeQueueTask.Id != Task.CurrentId)
            {
                _serverChangeQueueTask.Wait();
            }

            _log.Debug("Stopped server change queue processing");
        }

        /// <summary>
        /// Background loop that turns buffered server changes into queued actions for as long as
        /// _processServerChangeQueue is set.
        /// </summary>
        private void ProcessServerChangeQueue()
        {
            while (_processServerChangeQueue)
            {
                // The short 100 ms wait lets the loop notice a stop request even when no changes
                // arrive.
                if (!_serverChangeQueueEvent.Wait(TimeSpan.FromMilliseconds(100)))
                {
                    continue;
                }

                // Dequeue pending changes (with the lock acquired to avoid concurrency issues!)
                IList<ServerDirectoryChange> changes;
                // The lock makes the snapshot and the Clear one step, so a change enqueued by
                // SyncClient_DirectoryChanged is never lost between them.
                lock (_serverChangeQueue)
                {
                    // filter out changes that have already been seen.
                    long lastSeenChangeId = _lastSeenChangeId;
                    // Changes at or below the high-water mark are dropped, and one change is kept
                    // per item. Example: with last seen id 5 and queued ids 5 (item 10), 7 (item
                    // 10) and 8 (item 11), one change for item 10 and change 8 remain.
                    changes = _serverChangeQueue.Where(c => c.Id > lastSeenChangeId)
                        .DistinctBy(c => c.ItemId)
                        .ToList();
                    _serverChangeQueue.Clear();
                }
                
                if (changes.Count > 0)
                {
                    _log.Debug("Server change notifications:");
                    foreach (ServerDirectoryChange change in changes)
                    {
                        _log.Debug(StringTemplate.Format("Id: {Id}, ItemId: {ItemId}, Path: {Path}, Recurse: {Recurse}", change));
                    }

                    // Changed directories become server scan roots. Unknown directories get
                    // placeholder items with no path, and the sort puts them after the known
                    // paths. The same changes, for directories already in the database, give the
                    // database roots to compare against.
                    ISyncDatabase db = _dbFactory.GetSyncDatabase();
                    var serverScans = changes
                        .Select(c => new ScanItem(CreateSyncItemFromServerDirectoryChange(c), c.Id, c.Recurse))
                        .OrderBy(i => i.Item.RelativePath == null)
                        .ThenBy(i => i.Item.RelativePath).ToArray();
                    var dbScans = changes
                        .Select(cd => new { cd, dbItem = db.Items.GetById(cd.ItemId) })
                        .Where(a => a.dbItem != null)
                        .Select(a => new ScanItem(a.dbItem, a.cd.Id, a.cd.Recurse)).ToArray();

                    // We fill serverDirectoryChanges table now instead of waiting the end of the analysis because the 
                    // analysis can cause this thread to be interrupted -> we want to keep track of ServerDirectoryChanges
                    SaveServerDirectoryChanges(changes, false);

                    // The high-water mark moves forward before the analysis runs. If the analysis
                    // throws (it logs the error), the loop goes on with the next changes: the same
                    // change ids are filtered out on the next pass, and the copy saved by
                    // SaveServerDirectoryChanges is what keeps track of them.
                    _lastSeenChangeId = changes.Max(c => c.Id);
                    List<ISyncAction> actions;
                    try
                    {
                        // AnalyzeRemoteChanges logs its own errors. On failure this batch is
                        // dropped, and its changes stay only in the stored table written above.
                        actions = AnalyzeRemoteChanges(db, serverScans, dbScans, false).ToList();
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    // Enqueueing under the queue manager's lock adds the whole batch together.
                    // Deferred icon refresh updates the shell once for the batch.
                    lock (_queueManager.SyncLock)
                    {
                        List<ISyncAction> enqueuedActions = new List<ISyncAction>();
                        using (_shellRequestManager.DeferRefreshIcons())
                        {
                            foreach (ISyncAction action in actions)
                            {
                                if (TryEnqueueAction(action))
                                {
                                    // Each enqueued action raises its change's stored counter.
                                    // DecrementActionCount lowers it again when the action
                                    // completes.
                                    IncrementActionCount(action);
                                    enqueuedActions.Add(action);
                                }
                            }
                        }

                        // Only actions that were really enqueued are kept for the notification.
                        // The timer restart delays the message until batches stop arriving for ten
                        // seconds.
                        if (enqueuedActions.Any())
                        {
                            lock (_pendingServerNotifications)
                            {
                                foreach (ISyncAction action in enqueuedActions)
                                {
                                    _pendingServerNotifications.Add(action);
                                }
                            }

                            _serverNotificationTimer.Restart();
                        }
                    }
                }
            }
        }

        private void FileCreated(object sender, FileSystemEventArgs e)
        {
            // The entry may already be gone when the event is handled. Nothing is queued in that
            // case.
            IFileSystemEntry fse = _fileSystem.GetExistingFileOrDirectory(e.FullPath);
            if (fse == null)
            {
                return;
            }
            
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            var dbItem = db.Items.GetByPath(e.Name);
            // A created event for a directory the database already knows as Synchronized or Error
            // is ignored. Files always lead to an upload, and new directories to a directory
            // creation on the server.
            if (fse is IDirectoryItem && dbItem != null && dbItem.State.In(ItemState.Synchronized, ItemState.Error))
            {
                return;
            }

            var action = new UploadAction(CreateSyncItemFromLocalItem(fse, dbItem, e.Name, true)) { Cause = "File watcher notification (Created)" };

            TryEnqueueAction(action);
        }

        private void FileDeleted(object sender, FileSystemEventArgs e)
        {
            // A deletion of a path the database never knew has nothing on the server to remove.
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            var dbItem = db.Items.GetByPath(e.Name);
            if (dbItem == null)
            {
                return;
            }

            IFileSystemEntry fse;
            // The entry no longer exists on disk, so the database decides whether to model it as a
            // file or a directory. With exists false, the item gets size 0 and keeps the database
            // modification date.
            if (dbItem.IsDirectory)
            {
                fse = _fileSystem.GetDirectory(e.FullPath);
            }
            else
            {
                fse = _fileSystem.GetFile(e.FullPath);
            }

            var action = new DeleteRemoteAction(CreateSyncItemFromLocalItem(fse, dbItem, e.Name, false)) { Cause = "File watcher notification (Deleted)" };
            TryEnqueueAction(action);
        }

        private void FileModified(object sender, FileSystemEventArgs e)
        {
            IFileItem fse = _fileSystem.GetFile(e.FullPath);
            // Exists can happen with a MOD event on a file that has been deleted
            if (!fse.Exists())
            {
                return;
            }

            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            var dbItem = db.Items.GetByPath(e.Name);
            // Dates are compared to the whole second. For example, 10:00:05.9 on disk against
            // 10:00:05.1 in the database counts as unchanged and queues nothing.
            if (dbItem != null && fse.ModificationDateUtc.TruncateToSecond() == dbItem.ModificationDateUtc.TruncateToSecond())
            {
                return;
            }

            var action = new UploadAction(CreateSyncItemFromLocalItem(fse, dbItem, e.Name, true)) { Cause = "File watcher notification (Modified)" };
            TryEnqueueAction(action);
        }

        private void FileRenamed(object sender, RenamedEventArgs e)
        {
            IFileSystemEntry fse = _fileSystem.GetExistingFileOrDirectory(e.FullPath);
            if (fse == null)
            {
                return;
            }

            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            // The database row is found by the old path. The new item below takes the new path but
            // keeps that row's id and flags.
            var dbItem = db.Items.GetByPath(e.OldName);

            SyncItem item = CreateSyncItemFromLocalItem(fse, dbItem, e.Name, true);
            // A move across a shared-folder boundary is split into an upload of the new path and a
            // remote delete of the old one. Everything else is a plain rename or move.
            if (IsMove(e) && ShouldUploadAndDeleteInsteadOfMove(e.OldName, e.Name, dbItem))
            {
                // Upload + local file delete
                IFileSystemEntry oldFse = null;
                // oldFse stays null when the old path is unknown to the database. Nothing is then
                // on the server to delete, and only the upload is queued.
                if (dbItem != null)
                {
                    // The old entry is modeled as a file or directory according to the database
                    // row, because it no longer exists at the old path.
                    if (dbItem.IsDirectory)
                    {
                        oldFse = _fileSystem.GetDirectory(e.OldFullPath);
                    }
                    else
                    {
                        oldFse = _fileSystem.GetFile(e.OldFullPath);
                    }
                }

                string parentDirRelPath = Path.GetDirectoryName(e.Name);
                // ShouldUploadAndDeleteInsteadOfMove returns true only after finding this parent
                // directory in the database.
                SyncItem parentDirItem= db.Items.GetByPath(parentDirRelPath);

                // Id 0 and state None make PerformAction treat the upload as a new item, added to
                // the database under the new parent, rather than an update of the old row.
                item.Id = 0;
                item.ParentId = parentDirItem.Id;
                item.State = ItemState.None;
                
                var uploadAction = new UploadAction(item) { Cause = "File watcher notification (Moved to/from shared folder)" };
                var deleteAction = dbItem == null ? null : new DeleteRemoteAction(CreateSyncItemFromLocalItem(oldFse, dbItem, e.OldName, false)) { Cause = "File watcher notification (Moved to/from shared folder)" };
                // The upload is enqueued before the delete of the old path.
                TryEnqueueAction(uploadAction);
                if (deleteAction != null)
                    TryEnqueueAction(deleteAction);
            }
            else
            {
                // Rename or simple move
                var action = new RenameOrMoveRemoteAction(item, e.OldName) { Cause = "File watcher notification (Renamed)" };
                TryEnqueueAction(action);
            }
        }

        /// <summary>
        /// A rename inside one directory is not a move. For example, "a\x.txt" to "b\x.txt" is a
        /// move, while "a\x.txt" to "a\y.txt" is not.
        /// </summary>
        private static bool IsMove(RenamedEventArgs e)
        {
            string newDirRelPath = Path.GetDirectoryName(e.Name);
            string oldDirRelPath = Path.GetDirectoryName(e.OldName);
            return !PathHelper.IsSamePathAs(newDirRelPath, oldDirRelPath);
        }

        private bool ShouldUploadAndDeleteInsteadOfMove(string oldRelativePath, string newRelativePath, SyncItem oldDbItem)
        {
            // Find the new parent directory in the db
            string parentDirRelPath = Path.GetDirectoryName(newRelativePath);
            // Returns false when the new parent is unknown to the database. The caller then queues
            // a plain rename or move.
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            SyncItem parentDirItem = db.Items.GetByPath(parentDirRelPath);
            if (parentDirItem == null)
            {
                return false;
            }

            // Moving into a shared folder needs a split when the common ancestor of both paths is
            // known and is neither a shared folder nor inside one. Moving out of a shared-folder
            // child into a non-shared parent also needs a split. Moves within one shared folder
            // stay plain moves.
            if (parentDirItem.IsSharedFolder || parentDirItem.IsSharedFolderChild)
            {
                // Moved to a SHS
                string commonAncestor = PathHelper.GetCommonAncestor(oldRelativePath, newRelativePath);
                SyncItem ancestorItem = db.Items.GetByPath(commonAncestor);
                if (ancestorItem != null)
                {
                    if (!ancestorItem.IsSharedFolder && !ancestorItem.IsSharedFolderChild)
                    {
                        // We moved from/to an item that is outside of shared folders -> detected client side
                        return true;
                    }
                }
            }
            else if (oldDbItem != null && oldDbItem.IsSharedFolderChild)
            {
                // Moved from a SHS
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns false when nothing was started: another scan is running, or a stop was
        /// requested. Otherwise it returns true after enqueueing the actions found.
        /// </summary>
        private bool PerformScan()
        {
            if (_analyzing)
            {
                return false;
            }

            try
            {
                // Raised inside try, so the finally block clears it even when an analysis throws.
                _analyzing = true;

                // Reset analysis counter
                _fullSyncActionCount = 0;
                
                var db = _dbFactory.GetSyncDatabase();
                Messenger.Default.Post(this, new SyncProgressEventArgs(SyncStatus.Analyzing));
                var settings = _settingsProvider.Settings;
                IList<ScanItem> serverRoots;
                IList<ScanItem> dbRootItems;
                var syncInfo = db.SyncInfo.GetInfo();
                _log.DebugFormat("Last full synchronization: {0} - Last seen change id: {1}", syncInfo.LastFullSyncDateUtc, syncInfo.LastSeenChangeId);
                // A full sync is chosen when no change id was ever stored, no full sync is
                // recorded, or the last one is older than seven days. For example, a full sync
                // eight days ago forces another.
                bool isFullSyncNeeded = syncInfo.LastSeenChangeId == null || syncInfo.LastFullSyncDateUtc == null || syncInfo.LastFullSyncDateUtc.Value.IsOlderThan(TimeSpan.FromDays(7));
                var rootItem = GetOrCreateRootItem(db);
                if (isFullSyncNeeded)
                {
                    // Init full sync
                    _log.Info("Starting full synchronization");
                    // A full sync scans from the account root recursively. With no database roots,
                    // AnalyzeRemoteChanges compares against every row except the root.
                    serverRoots = new[]
                                      {
                                          new ScanItem(rootItem, null, true)
                                      };
                    dbRootItems = null;
                }
                else
                {
                    // Init partial sync
                    _log.Info("Starting partial synchronization");

                    // A partial sync merges the changes stored from earlier runs with those the
                    // server reports since the last seen id.
                    var dbDirChanges = db.ServerDirectoryChanges.ToList();
                    var serverDirChanges = _syncClient.GetChangesSince(syncInfo.LastSeenChangeId.Value);
                    // The changes are grouped by item, and the highest id wins. Example: stored
                    // change 12 and server change 15 for item 4 become one change 15. The counters
                    // restart at zero, because enqueueing below rebuilds them.
                    var changedDirs = dbDirChanges
                        .Concat(serverDirChanges)
                        .GroupBy(c => c.ItemId)
                        .Select(g => new { g, last = g.MaxBy(c => c.Id) })
                        .Select(a => new ServerDirectoryChange { Id = a.last.Id, ItemId = a.last.ItemId, Path = a.last.Path, ActionCount = 0, Recurse = a.last.Recurse })
                        .ToArray();
                    // Directories left in Error state are added as non-recursive roots without a
                    // change id, unless the same item is already a changed root. They are
                    // rescanned every time until they recover.
                    var errorDirs = db.Items.GetDirectoriesWithErrors().Select(d => new ScanItem(d, null, false)).ToArray();
                    serverRoots = changedDirs
                        .Select(c => new ScanItem(CreateSyncItemFromServerDirectoryChange(c), c.Id, c.Recurse))
                        .UnionBy(errorDirs, i => i.Item.Id)
                        .OrderBy(i => i.Item.RelativePath == null)
                        .ThenBy(i => i.Item.RelativePath).ToArray();
                    // The stored change table is replaced by this merged set before analysis, so a
                    // stop in the middle of the analysis does not lose it.
                    dbRootItems = changedDirs
                        .Select(cd => new { cd, dbItem = db.Items.GetById(cd.ItemId) })
                        .Where(a => a.dbItem != null)
                        .Select(a => new ScanItem(a.dbItem, a.cd.Id, a.cd.Recurse))
                        .UnionBy(errorDirs, i => i.Item.Id)
                        .ToArray();

                    // We fill serverDirectoryChanges table now instead of waiting the end of the analysis because the 
                    // analysis can cause this thread to be interrupted -> we want to keep track of ServerDirectoryChanges
                    SaveServerDirectoryChanges(changedDirs, true);
                }

                // The high-water mark moves to the account's current change id before analysis.
                // Notifications up to that id are then filtered out by ProcessServerChangeQueue.
                syncInfo.LastSeenChangeId = _lastSeenChangeId = _accountInfo.LastChangeId;
                db.SyncInfo.SetInfo(syncInfo);

                // Both analyses return materialized lists, so the server comparison runs before
                // the local one. Each returns an empty list if a stop is requested midway.
                IEnumerable<ISyncAction> serverActions = AnalyzeRemoteChanges(db, serverRoots, dbRootItems, isFullSyncNeeded);
                IEnumerable<ISyncAction> localActions = AnalyzeLocalChanges(db, settings.SyncFolder);
                
                if (_isSyncStopping)
                {
                    return false;
                }

                var actions = serverActions.Concat(localActions).ToList();

                if (_isSyncStopping)
                {
                    return false;
                }

                int addedActionCount = 0;
                
                // Enqueue actions
                lock (_queueManager.SyncLock)
                {
                    using (_shellRequestManager.DeferRefreshIcons())
                    {
                        foreach (ISyncAction action in actions)
                        {
                            if (_isSyncStopping)
                            {
                                break;
                            }

                            // Marking full-sync actions lets DecrementActionCount count them down
                            // toward recording the full sync date.
                            action.IsCausedByFullSync = isFullSyncNeeded;
                            
                            if (TryEnqueueAction(action))
                            {
                                addedActionCount++;
                                IncrementActionCount(action);
                            }
                        }

                        // Clear directory changes that were successfully processed
                        db.ServerDirectoryChanges.ClearComplete();

                        // A stop during enqueueing discards what was queued, and the caller treats
                        // the scan as not run.
                        if (_isSyncStopping)
                        {
                            _queueManager.Clear();
                            _fullSyncActionCount = 0;
                            return false;
                        }

                        // With nothing to do, a full sync is complete at once, so its date is
                        // recorded here rather than by DecrementActionCount. Idle status is posted
                        // in either case.
                        if (addedActionCount == 0)
                        {
                            // Nothing to do
                            if (isFullSyncNeeded)
                            {
                                syncInfo.LastFullSyncDateUtc = DateTime.UtcNow;
                                db.SyncInfo.SetInfo(syncInfo);
                            }

                            Messenger.Default.Post(this, new SyncProgressEventArgs(SyncStatus.Idle));
                        }

                        // The counter starts at the number of full-sync actions enqueued. For
                        // three actions, the third completion writes the full sync date.
                        if (isFullSyncNeeded)
                        {
                            _fullSyncActionCount = addedActionCount;
                        }
                    }
                }
            }
            finally
            {
                _analyzing = false;
                _log.Debug("Leaving PerformScan");
            }

            // Reaching here means the scan completed and its actions are enqueued, which lets
            // ResumeSync start queue processing.
            return true;
        }

        /// <summary>
        /// clear true replaces the stored changes, as PerformScan does. false adds to them, as
        /// ProcessServerChangeQueue does.
        /// </summary>
        private void SaveServerDirectoryChanges(IEnumerable<ServerDirectoryChange> changes, bool clear)
        {
            _dbFactory.GetSyncDatabase().ServerDirectoryChanges.TryAddAll(changes, clear);
        }

        /// <summary>
        /// Cheap checks run now (checkFile false). Size, attribute and existence checks wait until
        /// PerformAction. The shell shows the item as synchronizing only if the queue manager
        /// accepts the action.
        /// </summary>
        private bool TryEnqueueAction(ISyncAction action)
        {
            if (ShouldIgnoreAction(action, false))
            {
                return false;
            }

            if (_queueManager.Add(action))
            {
                _shellRequestManager.SetSynchronizing(action.Item);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the action must be dropped. The checks run in order: path characters,
        /// dot files when IgnoreDotFiles is on, then, with checkFile, size limits, system or hidden
        /// attributes for uploads, missing files and access denial. The first check that applies
        /// decides.
        /// </summary>
        private bool ShouldIgnoreAction(ISyncAction action, bool checkFile)
        {
            bool ignoreAction = false;
            bool permissionDenied = false;
            string notificationMessage = null;
            UnsyncedCause cause = UnsyncedCause.None;
            Exception exception = null;
            if (!IsPathValid(action.Item.RelativePath))
            {
                _log.WarnFormat("Ignoring file or directory '{0}' because its path contains invalid characters", action.Item);
                ignoreAction = true;

                // Only log notifications for new items
                if (action.Kind == SyncActionKind.Transfer)
                {
                    notificationMessage = LocalizedStrings.NotTransfered_InvalidPathCharsTextFormat;
                    cause = UnsyncedCause.PathInvalidChars;
                }
            }
            else if (_settingsProvider.Settings.IgnoreDotFiles && ItemOrParentIsDotFile(action.Item.RelativePath))
            {
                // Avoid ignoring Delete actions for dot files, because creation is prevented on server
                // Creation of dot files will be prevented for local actions (RenameOrMoveLocal, Download)
                if (action.Kind == SyncActionKind.Delete && action.Item.State == ItemState.Synchronized)
                {
                    action.MarkItemAsIgnored = true;
                }
                else
                {
                    _log.InfoFormat("Ignoring file or directory '{0}' because it's a Mac or UNIX hidden file", action.Item);
                    ignoreAction = true;
                }
            }
            else if (checkFile)
            {
                bool notFound = false;
                try
                {
                    // Size limits apply only to files. HasAcceptableSize opens the file, so the
                    // missing-file and access exceptions below can come from it.
                    if (!action.Item.IsDirectory && !HasAcceptableSize(action, _accountInfo.FileSizeLimits))
                    {
                        _log.InfoFormat("Ignoring file '{0}' because its size is too large", action.Item);
                        ignoreAction = true;
                        notificationMessage = LocalizedStrings.NotTransfered_FileTooLargeTextFormat;
                        cause = UnsyncedCause.FileTooLarge;
                    }
                    else if (action.Direction == SyncActionDirection.ToRemote)
                    {
                        if (IsSystem(action))
                        {
                            _log.InfoFormat("Ignoring file or directory '{0}' because it's a system file", action.Item);
                            ignoreAction = true;
                        }
                        else if (IsHidden(action))
                        {
                            _log.InfoFormat("Ignoring file or directory '{0}' because it's hidden", action.Item);
                            ignoreAction = true;
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                    // A missing file or directory is dropped quietly, with no unsynced entry,
                    // because cause stays None.
                    notFound = true;
                }
                catch (DirectoryNotFoundException)
                {
                    notFound = true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    // Access denial is counted separately from ignoreAction but ends the same way
                    // below: the action is dropped, and the item is recorded as unsynced with
                    // FileErrorContentsUnreadable.
                    permissionDenied = true;
                    notificationMessage = LocalizedStrings.NotTransfered_AccessDeniedTextFormat;
                    cause = UnsyncedCause.FileErrorContentsUnreadable;
                    exception = ex;
                    _shellRequestManager.SetError(action.Item);
                }
                if (notFound)
                {
                    _log.InfoFormat("Ignoring file or directory '{0}' because it doesn't exist", action.Item);
                    ignoreAction = true;
                }
            }

            if (ignoreAction || permissionDenied)
            {
                // If the item exists in DB, it is marked as in error, otherwise
                // it would be processed again and again at every sync, in vain.
                var item = action.Item;
                // Items with id 0 have no database row, so there is nothing to mark.
                if (item.Id > 0)
                {
                    var db = _dbFactory.GetSyncDatabase();
                    var dbItem = db.Items.GetById(item.Id);
                    if (dbItem != null)
                    {
                        dbItem.State = ItemState.Error;
                        db.Items.Update(dbItem);
                    }
                }

                string notificationText = null;
                if (!StringExtensions.IsNullOrEmpty(notificationMessage))
                {
                    // The localized template is filled with the item's file name.
                    notificationText = StringTemplate.Format(notificationMessage, new { FileName = item.Name });
                }

                // Only invalid characters on transfers, oversized files and access denial set a
                // cause. Hidden, system, dot-file and missing items are dropped without an
                // unsynced entry or a user alert.
                if (cause != UnsyncedCause.None)
                {
                    LogUnsyncedItem(action, exception, cause, notificationText);
                }

                _shellRequestManager.SetIgnored(action.Item);
                return true;
            }

            return false;
        }

        private static bool IsPathValid(string relativePath)
        {
            // U+00A0 (non-breaking space) passes PathHelper.IsPathValid, so it is rejected here.
            return PathHelper.IsPathValid(relativePath) && relativePath.IndexOfAny(new[] { '\u00A0' }) < 0;
        }

        /// <summary>
        /// Checked only for uploads, inside ShouldIgnoreAction with checkFile set.
        /// </summary>
        private bool IsSystem(ISyncAction action)
        {
            return IsFlagSetOnAncestorOrSelf(action, f => f.IsSystem);
        }

        private bool IsHidden(ISyncAction action)
        {
            return IsFlagSetOnAncestorOrSelf(action, f => f.IsHidden);
        }

        /// <summary>
        /// The entry found during local analysis is reused when present. Otherwise the entry is
        /// looked up on disk, and a missing entry yields false. The walk goes up through parents
        /// and stops before the sync root itself, so for "A\B\c.txt" with B hidden the result is
        /// true.
        /// </summary>
        private bool IsFlagSetOnAncestorOrSelf(ISyncAction action, Func<IFileSystemEntry, bool> flagSelector)
        {
            string rootPath = _settingsProvider.Settings.SyncFolder;
            IFileSystemEntry current = action.AnalyzedLocalFile;
            if (current == null)
            {
                string fullPath = Path.Combine(rootPath, action.Item.RelativePath);
                current = _fileSystem.GetExistingFileOrDirectory(fullPath);
            }

            while (current != null && !PathHelper.IsSamePathAs(current.Path, rootPath))
            {
                if (flagSelector(current))
                {
                    return true;
                }

                current = current.Parent;
            }

            return false;
        }

        /// <summary>
        /// Each segment is tested, last first. For example, "docs\.cache\x.bin" tests "x.bin" and
        /// then ".cache", which is true. A null or empty path ends the loop.
        /// </summary>
        private static bool ItemOrParentIsDotFile(string relativePath)
        {
            while (!StringExtensions.IsNullOrEmpty(relativePath))
            {
                if (Path.GetFileName(relativePath).StartsWith("."))
                {
                    return true;
                }

                relativePath = Path.GetDirectoryName(relativePath);
            }

            return false;
        }

        private bool IsAccessDenied(SyncItem item)
        {
            // The item is resolved under the sync folder as a file or directory according to its
            // database flag. The file system entry then reports whether access is denied.
            string path = Path.Combine(_settingsProvider.Settings.SyncFolder, item.RelativePath);
            IFileSystemEntry itemEntry = !item.IsDirectory
                                             ? (IFileSystemEntry)_fileSystem.GetFile(path)
                                             : _fileSystem.GetDirectory(path);

            return itemEntry.IsAccessDenied();
        }
        
        // Used for unit tests
        internal bool HasAcceptableSize(ISyncAction action, FileSizeLimits limits)
        {
            // Only uploads of content are limited. Every other action passes.
            if (action.Kind == SyncActionKind.Transfer && action.Direction == SyncActionDirection.ToRemote)
            {
                SyncItem item = action.Item;

                string path = Path.Combine(_settingsProvider.Settings.SyncFolder, item.RelativePath);
                // Opening the file makes a missing or unreadable file throw. ShouldIgnoreAction
                // catches that and classifies it, while the size itself comes from the item.
                using (_fileSystem.GetFile(path).OpenRead())
                {
                    long fileSize = item.Size;
                    string ext = Path.GetExtension(item.Name);
                    if (!string.IsNullOrEmpty(ext))
                    {
                        // Remove trailing dot
                        ext = ext.TrimStart('.');
                        // The first per-type limit listing the extension, compared
                        // case-insensitively, wins over the default. Example: "Movie.MP4" of size
                        // 150 against an "mp4" limit of 100 is rejected.
                        FileTypeSizeLimit typeLimit = limits.ByType.FirstOrDefault(t => t.Extensions.Contains(ext, StringComparer.CurrentCultureIgnoreCase));
                        if (typeLimit != null)
                        {
                            return fileSize <= typeLimit.MaxFileSize;
                        }
                    }

                    return fileSize <= limits.DefaultMaxFileSize;
                }
            }

            return true;
        }

        private SyncItem GetOrCreateRootItem(ISyncDatabase db)
        {
            // The root id comes from the account info. A missing root row is created as a
            // synchronized directory with an empty relative path and no parent. The full-sync
            // database query in AnalyzeRemoteChanges excludes it because ParentId is null.
            long rootId = AccountInfo.RootItemId;
            SyncItem result = db.Items.GetById(rootId);

            if (result == null)
            {
                result = new SyncItem
                             {
                                 Id = rootId,
                                 RelativePath = "",
                                 IsDirectory = true,
                                 Name = "<root>",
                                 Size = 4096,
                                 ModificationDateUtc = DateTime.UtcNow,
                                 State = ItemState.Synchronized
                             };
                db.Items.Add(result);
            }

            return result;
        }

        private IEnumerable<ISyncAction> AnalyzeLocalChanges(ISyncDatabase db, string rootPath)
        {
            try
            {
                _log.Debug("Analyzing local changes...");
                /*
                 * Get local items and database items, both by order of path.
                 * Local items that are new or more recent than their database item are reported as uploads,
                 * database items that no longer exist on disk are reported as delete operations.
                 */
                var allLocalItems = EnumerateAllLocalItems(rootPath).Select(localItem => new
                                                                                             {
                                                                                                 localItem,
                                                                                                 relativePath = PathHelper.GetRelativePath(localItem.Path, rootPath)
                                                                                             })
                    .OrderBy(a => a.relativePath);
                // A left join by relative path keeps local entries with no database row, and files
                // whose disk date is later to the second. Directories appear here only when new,
                // as the inline note explains.
                var newOrModifiedLocalItems = from a in allLocalItems
                              join dbItem in db.Items on a.relativePath equals dbItem.RelativePath into tmp
                              from dbItem in tmp.DefaultIfEmpty()
                              where dbItem == null || !dbItem.IsDirectory && dbItem.ModificationDateUtc.TruncateToSecond() < a.localItem.ModificationDateUtc.TruncateToSecond() // For a directory, ModificationDate doesn't change when content of the directory change
                              select new
                                         {
                                             item = CreateSyncItemFromLocalItem(a.localItem, dbItem, a.relativePath, true),
                                             file = a.localItem
                                         };
                // Every database row is checked on disk, in path order, as a file or directory
                // according to its flag.
                var locallyDeletedDbItems = from dbItem in db.Items.OrderBy(dbItem => dbItem.RelativePath)
                              let fullPath = Path.Combine(rootPath, dbItem.RelativePath)
                              let localItem = dbItem.IsDirectory ? (IFileSystemEntry)_fileSystem.GetDirectory(fullPath) : _fileSystem.GetFile(fullPath)
                              where !localItem.Exists()
                              select dbItem;

                var actions = new List<ISyncAction>();
                var missingDirectories = new List<string>();
                // Deletions are gathered before uploads. The order matters because each deleted
                // directory is added to missingDirectories so its descendants are skipped.
                foreach (SyncItem item in locallyDeletedDbItems)
                {
                    // A stop request abandons the analysis with an empty result instead of a
                    // partial one.
                    if (_isSyncStopping)
                    {
                        return Enumerable.Empty<SyncAction>();
                    }

                    // If the parent was considered deleted (and consequently if this item was considered deleted), we don't queue a delete action
                    bool parentIsDeleted = missingDirectories.Any(p => PathHelper.IsAncestorOf(p, item.RelativePath));
                    // Path order puts a deleted directory before its contents. For example, after
                    // "A" is found missing, "A\b.txt" is skipped, and deleting the directory
                    // covers it.
                    if (parentIsDeleted)
                    {
                        continue;
                    }

                    // If local file or folder denies read or execution
                    if (IsAccessDenied(item))
                    {
                        // A row whose entry only looks missing because access is denied gets an
                        // error mark in the shell. No remote delete is queued for it.
                        _log.ErrorFormat("Access to '{0}' is denied", item);
                        _shellRequestManager.SetError(item.RelativePath, item.IsDirectory);
                        continue;
                    }

                    // A missing entry whose name is not in NFC form is not deleted remotely. It is
                    // still added to missingDirectories when it is a directory, so its children are
                    // skipped too.
                    if(PathHelper.IsNFC(item.Name))
                    {
                        // Deleted
                        _log.DebugFormat("File or directory {0} has been deleted locally (present in local DB but not on disk)", item.RelativePath);
                        // We use the item known on the server so the DeleteRemoteAction can resolve the graph and filter out duplicate actions
                        actions.Add(new DeleteRemoteAction(item) { Cause = "Local changes analysis" });
                    }
                    else {
                        // Nothing from the item's name is logged here, only that a non-NFC
                        // deletion was skipped.
                        _log.Info($"Ignoring deletion of file name in normalized form D");
                    }
                    if (item.IsDirectory)
                    {
                        missingDirectories.Add(item.RelativePath);
                    }
                }

                foreach (var a in newOrModifiedLocalItems)
                {
                    if (_isSyncStopping)
                    {
                        return Enumerable.Empty<SyncAction>();
                    }

                    // An id taken from the database row marks a modification. A new item has id 0.
                    if (a.item.Id > 0)
                    {
                        // Modified
                        _log.DebugFormat("File {0} has been modified locally (date on disk is more recent)", a.item.RelativePath);
                    }
                    else
                    {
                        // Created
                        _log.DebugFormat("File or directory {0} has been created locally (not present in local DB)", a.item.RelativePath);
                    }

                    // The disk entry is attached so IsFlagSetOnAncestorOrSelf can test its
                    // attributes without looking it up again.
                    actions.Add(new UploadAction(a.item) { Cause = "Local changes analysis", AnalyzedLocalFile = a.file });
                }

                _log.Debug("Local analysis completed.");
                return actions;
            }
            catch (Exception ex)
            {
                _log.Error("Error analyzing local changes", ex);
                throw;
            }
        }

        private IEnumerable<ISyncAction> AnalyzeRemoteChanges(ISyncDatabase db, IList<ScanItem> serverRoots, IList<ScanItem> dbRoots, bool isFullSync)
        {
            try
            {
                _log.Debug("Analyzing remote changes...");

                // Server items are fetched once, sorted by path and kept in a list, because both
                // joins below read them.
                var serverItems = EnumerateAllServerItems(serverRoots).OrderBy(i => i.Item.RelativePath).ToList();
                /* 
                 * Exclude the root item.
                 * It must be synchronized just as any other item (for exemple, shares could have been deleted when the folder was unavailable)
                 * but the root item cannot be deleted => it must be excluded from the results. 
                 */
                var dbItems = (isFullSync
                                 ? db.Items.Where(r => r.ParentId != null)
                                 : EnumerateDbItems(dbRoots))
                                 .OrderBy(item => item.RelativePath);

                // Actions for downloads, renames and deletions are collected in actions. Unchanged
                // files that lack a local hash go into skips.
                var actions = new List<ISyncAction>();
                var skips = new List<SyncItem>();

                // Database rows with no matching server id are treated as deleted on the server.
                var deletedOnServer =
                    from dbItem in dbItems
                    join serverScanItem in serverItems on dbItem.Id equals serverScanItem.Item.Id into tmp
                    from serverScanItem in tmp.DefaultIfEmpty()
                    where serverScanItem == null
                    select dbItem;

                var serverDbMatches =
                    (from serverScanItem in serverItems
                    join dbItem in dbItems on serverScanItem.Item.Id equals dbItem.Id into tmp
                    from dbItem in tmp.DefaultIfEmpty()
                    select new { serverScanItem, dbItem });

                foreach (SyncItem item in deletedOnServer)
                {
                    if (_isSyncStopping)
                    {
                        return Enumerable.Empty<SyncAction>();
                    }

                    _log.DebugFormat("File or directory {0} has been deleted on the server (present in local DB but not on the server)", item.RelativePath);

                    var action = new DeleteLocalAction(item) { Cause = "Remote changes analysis" };
                    // The deepest server root with a known path that contains the item supplies
                    // the change id. Example: with roots "A" (change 9) and "A\B" (change 12), the
                    // item "A\B\c" gets 12.
                    var rootItem = serverRoots.Where(r => r.Item.RelativePath != null && item.RelativePath.IsDescendantOf(r.Item.RelativePath))
                        .OrderByDescending(r => r.Item.RelativePath.Length)
                        .FirstOrDefault();
                    if (rootItem != null)
                    {
                        action.ChangeId = rootItem.ChangeId;
                    }

                    actions.Add(action);
                }

                foreach (var a in serverDbMatches)
                {
                    if (_isSyncStopping)
                    {
                        return Enumerable.Empty<SyncAction>();
                    }

                    SyncItem dbItem = a.dbItem;
                    ScanItem serverScanItem = a.serverScanItem;
                    // The result takes all of its values from the server except its state. That is
                    // kept from the database, and None for new items makes PerformAction add them.
                    SyncItem serverItem = CreateSyncItemFromServerItem(serverScanItem.Item, dbItem);
                    if (dbItem != null)
                    {
                        bool renaming = false;
                        // A different name or parent id means the server renamed or moved the
                        // item, so a local rename or move is queued to the server's path.
                        if (!PathHelper.PathComparer.Equals(dbItem.Name, serverScanItem.Item.Name) || dbItem.ParentId != serverScanItem.Item.ParentId)
                        {
                            _log.DebugFormat("File or directory {0} has been renamed or moved to {1} on the server (present in local DB but with a different name or parent id)", dbItem, serverScanItem.Item.RelativePath);
                            actions.Add(new RenameOrMoveLocalAction(serverItem, dbItem.RelativePath) { Cause = "Remote changes analysis", ChangeId = serverScanItem.ChangeId });
                            renaming = true;
                        }

                        bool isModified = false;
                        // Only files are compared by date, to the second, and only a later server
                        // date counts.
                        if (!serverScanItem.Item.IsDirectory && dbItem.ModificationDateUtc.TruncateToSecond() < serverScanItem.Item.ModificationDateUtc.TruncateToSecond())
                        {
                            // We have seen cases for which the hash are not sent by the server (SHS structure was moved to another SHS -> WHY ?)
                            // In this situation, a full hashes listing on server will be executed during the next synchro, our local hashes will be updated
                            // so we need to exclude such occurence to avoid an unnecessary and big download.
                            bool serverSentHashes = serverScanItem.Item.MD5 != null || serverScanItem.Item.SHA1 != null;
                            // Without a rename, a later date always downloads. After a rename, the
                            // download happens only when the server sent hashes and they differ,
                            // which keeps a moved but identical file from being downloaded again.
                            if (!renaming || serverSentHashes && !HaveSameHashes(serverScanItem.Item, dbItem))
                            {
                                isModified = true;
                                _log.DebugFormat("File or directory {0} has been modified on the server (server date more recent)", serverItem.RelativePath);
                                actions.Add(new DownloadAction(serverItem) { Cause = "Remote changes analysis", ChangeId = serverScanItem.ChangeId });
                            }
                        }

                        // An unchanged file missing either local hash is collected, and
                        // UpdateHashes fills the hashes at the end.
                        if (!serverScanItem.Item.IsDirectory && !isModified)
                        {
                            // If the item is not a directory, equal, but have no hashes, ask hashes
                            if (dbItem.MD5 == null || dbItem.SHA1 == null)
                            {
                                skips.Add(serverScanItem.Item);
                            }
                        }

                        // A directory in Error state that is seen again without a rename goes
                        // back to Synchronized.
                        if (serverScanItem.Item.IsDirectory && dbItem.State == ItemState.Error && !renaming)
                        {
                            // Resolved error on a folder - remove the error state
                            dbItem.State = ItemState.Synchronized;
                            // Both the database row and the shell icon are updated at once.
                            db.Items.Update(dbItem);
                            _shellRequestManager.SetUpToDate(dbItem);
                        }
                    }
                    else
                    {
                        // Server items with no database row are new and are downloaded.
                        _log.DebugFormat("File or directory {0} has been created on the server (not present in local DB)", serverItem.RelativePath);
                        actions.Add(new DownloadAction(serverItem) { Cause = "Remote changes analysis", ChangeId = serverScanItem.ChangeId });
                    }
                }

                // Hashes for all collected files are refreshed in one call after the loop.
                db.Items.UpdateHashes(skips);

                _log.Debug("Remote analysis completed.");
                return actions;
            }
            catch (Exception ex)
            {
                _log.Error("Error analyzing remote changes", ex);
                throw;
            }
        }

        /// <summary>
        /// Breadth-first walk of the database under the given roots. The roots themselves are not
        /// yielded. Their direct children inherit each root's Recurse flag, and deeper items always
        /// recurse. For a non-recursive root, only its direct children are returned.
        /// </summary>
        private IEnumerable<SyncItem> EnumerateDbItems(IList<ScanItem> dbRoots)
        {
            var db = _dbFactory.GetSyncDatabase();

            var rootChildren = dbRoots.SelectMany(r => db.Items.GetChildren(r.Item), (r, c) => new { Item = c, r.Recurse });
            var queue = rootChildren.ToQueue();
            // Seeded with the root ids, so a root met again as a descendant is yielded but not
            // expanded a second time.
            var scanned = new HashSet<long>(dbRoots.Select(a => a.Item.Id));

            while (queue.Count > 0)
            {
                if (_isSyncStopping)
                {
                    yield break;
                }

                var currentItem = queue.Dequeue();
                SyncItem item = currentItem.Item;
                var recurse = currentItem.Recurse;
                yield return item;

                // Children of a directory are read once. The id set keeps a directory reachable
                // through two roots from being expanded again.
                if (recurse && item.IsDirectory && !scanned.Contains(item.Id))
                {
                    var children = db.Items.GetChildren(item);
                    foreach (SyncItem child in children)
                    {
                        queue.Enqueue(new { Item = child, Recurse = true });
                    }

                    scanned.Add(item.Id);
                }
            }
        }

        private IEnumerable<ScanItem> EnumerateAllServerItems(IList<ScanItem> roots)
        {
            // Used when we needs to complete the item's relative path (when using GetItems() instead of GetLogicalPath() in SyncClient)
            var rootById = roots.ToDictionary(r => r.Item.Id, r => r.Item);

            // The children of each root are fetched lazily, and each child carries its parent item
            // and the root's change id and Recurse flag.
            var rootChildren = roots.SelectMany(r => TryGetItems(r.Item.Id), (r, c) => new { Item = c, ParentItem = r.Item, r.ChangeId, r.Recurse });
            // The queue starts empty. The loop below fills it one root child at a time, so a stop
            // request can end the listing between children.
            var queue = rootChildren.TakeNone().ToQueue();
            foreach (var rootChild in rootChildren)
            {
                if (_isSyncStopping)
                {
                    yield break;
                }

                queue.Enqueue(rootChild);
            }

            var scanned = new HashSet<long>(roots.Select(a => a.Item.Id));

            while (queue.Count > 0)
            {
                var currentItem = queue.Dequeue();
                SyncItem item = currentItem.Item;
                SyncItem parentItem = currentItem.ParentItem;
                var changeId = currentItem.ChangeId;
                var recurse = currentItem.Recurse;

                // Placeholder roots from CreateSyncItemFromServerDirectoryChange have no path. The
                // server's logical path supplies it as joined names, such as "Projects" and
                // "Plans" giving "Projects\Plans". Its last entry also gives the parent's Name and
                // ParentId.
                if (parentItem.RelativePath == null)
                {
                    // The relative path of the parent is unknown: get it from the server
                    _log.WarnFormat("Unknown relative path for '{0}', getting it from server", parentItem);
                    var logicalPath = _syncClient.GetLogicalPath(parentItem.Id);
                    parentItem.RelativePath = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), logicalPath.Select(p => p.Name));
                    var last = logicalPath.Last();
                    parentItem.Name = last.Name;
                    parentItem.ParentId = last.ParentId;
                }

                // Each child's path is built from its parent's path. Queue order puts a parent
                // before its children.
                item.RelativePath = UncheckedPath.Combine(parentItem.RelativePath, item.Name);

                // When one root is found under another root, the root's own item takes the
                // resolved path, name and parent. Later code reading the roots, such as the sort
                // in ProcessServerChangeQueue and the change-id lookup in AnalyzeRemoteChanges,
                // then sees that path.
                if (rootById.TryGetValue(item.Id, out SyncItem rootItem))
                {
                    rootItem.RelativePath = item.RelativePath;
                    rootItem.Name = item.Name;
                    rootItem.ParentId = item.ParentId;
                }

                yield return new ScanItem(item, changeId, recurse);

                if (_isSyncStopping)
                {
                    yield break;
                }

                // Descendants inherit the change id of the root they came from. The scanned set
                // keeps a directory from being listed twice.
                if (recurse && item.IsDirectory && !scanned.Contains(item.Id))
                {
                    foreach (SyncItem child in TryGetItems(item.Id))
                    {
                        if (_isSyncStopping)
                        {
                            yield break;
                        }

                        queue.Enqueue(new { Item = child, ParentItem = item, ChangeId = changeId, Recurse = true });
                    }

                    scanned.Add(item.Id);
                }
            }
        }

        /// <summary>
        /// A parent that is missing or not permitted yields no children. The analysis then sees
        /// nothing under that id.
        /// </summary>
        private IEnumerable<SyncItem> TryGetItems(long parentId)
        {
            try
            {
                return _syncClient.GetItems(parentId);
            }
            catch (ItemNotFoundException)
            {
                // Item may be missing for example when a remote deletion and a reinstallation happen before the local install folder had a chance to know about the deletion (tested in production)
            }
            catch (PermissionDeniedException)
            {
                // May happen for linked folders with pending or denied invitations
            }

            return Enumerable.Empty<SyncItem>();
        }

        private IEnumerable<IFileSystemEntry> EnumerateAllLocalItems(string rootPath)
        {
            // Breadth-first walk from the sync root, including the root entry itself.
            var root = new AnalysisDirectoryItem(_fileSystem.GetDirectory(rootPath), null);
            var queue = new Queue<IFileSystemEntry>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                IFileSystemEntry item = queue.Dequeue();
                // A reparse point is neither yielded nor entered, so nothing behind a link or
                // junction is synchronized.
                if (item.IsReparsePoint)
                {
                    // Don't explore symbolic links or junction points
                    continue;
                }

                yield return item;
                if (_isSyncStopping)
                {
                    yield break;
                }

                if (item is IDirectoryItem directory)
                {
                    IEnumerable<IFileSystemEntry> children;
                    try
                    {
                        // A directory that cannot be listed is reported to the user, marked in
                        // error in the shell, and skipped with everything under it.
                        children = directory.GetChildren();
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        _log.ErrorFormat("Access to '{0}' is denied", item);
                        string notificationText = StringTemplate.Format(LocalizedStrings.NotTransfered_AccessDeniedTextFormat, new { FileName = item.Name });
                        Messenger.Default.Post(this, new MessageErrorEventArgs(ex, notificationText));
                        string relativePath = PathHelper.GetRelativePath(directory.Path, rootPath);
                        _shellRequestManager.SetError(relativePath, true);
                        continue;
                    }

                    try
                    {
                        foreach (IFileSystemEntry child in children)
                        {
                            if (_isSyncStopping)
                            {
                                yield break;
                            }

                            queue.Enqueue(child);
                        }
                    }
                    catch (PathTooLongException e)
                    {
                        // A path that is too long stops the listing of this directory. Children
                        // enqueued before the exception are still walked, and the directory is
                        // marked in error.
                        _log.ErrorFormat("Path too long in '{0}'", item);
                        string notificationText = StringTemplate.Format(LocalizedStrings.NotTransfered_PathTooLongTextFormat, new { FileName = item.Name });
                        Messenger.Default.Post(this, new MessageErrorEventArgs(e, notificationText));
                        string relativePath = PathHelper.GetRelativePath(directory.Path, rootPath);
                        _shellRequestManager.SetError(relativePath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Interrupted transfers from an earlier session are resumed before the queue task starts.
        /// </summary>
        private void StartQueueProcessing()
        {
            _log.Debug("Starting queue processing");

            // If some download were premature interrupted in an other session, resume them
            _syncClient.ResumeTransfers();

            _processQueue = true;
            _queueTask = TaskHelper.StartNew(ProcessQueue, "Queue processing", TaskCreationOptions.LongRunning);

            _log.Debug("Queue processing started");
        }

        private void StopQueueProcessing()
		{
            _log.Debug("Stopping queue processing");

			// The flag is cleared first and the current transfer is cancelled, so the running
			// action ends. The task is then waited on, except when the caller is the queue task
			// itself. Errors from the wait are only logged.
			_processQueue = false;
            _system.AllowStandby();
            _syncClient.CancelCurrentTransfer();
            try
            {
                if (_queueTask != null && _queueTask.Id != Task.CurrentId)
                {
                    _queueTask.Wait();
                }
            }
            catch (Exception e)
            {
                _log.Error("Error stopping queue processing", e);
            }
            
            _log.Debug("Queue processing stopped");
		}

        /// <summary>
        /// Creates a <see cref="SyncItem"/> matching the specified file system entry.
        /// </summary>
        /// <param name="entry">The file system entry that triggered this item creation</param>
        /// <param name="dbItem">The db item we find on local db for the same relative path (deleted and created has the same relative path)</param>
        /// <param name="relativePath">The relative path of the item</param>
        /// <param name="exists">Whether the entry exists on disk</param>
        private static SyncItem CreateSyncItemFromLocalItem(IFileSystemEntry entry, SyncItem dbItem, string relativePath, bool exists)
        {
            // Identity, state and share flags come from the database row when there is one. Name,
            // type, size and date come from the disk entry. With exists false, size is 0 and the
            // date falls back to the database row, or to now when there is no row.
            var result = new SyncItem
            {
                Id = dbItem != null ? dbItem.Id : 0,
                ParentId = dbItem?.ParentId,
                Name = entry.Name,
                IsDirectory = entry is IDirectoryItem,
                Size = exists && entry is IFileItem ? ((IFileItem)entry).Size : 0,
                ModificationDateUtc = exists ? entry.ModificationDateUtc : (dbItem != null ? dbItem.ModificationDateUtc : DateTime.UtcNow),
                MimeType = dbItem != null ? dbItem.MimeType : null,
                RelativePath = relativePath,
                State = dbItem != null ? dbItem.State : ItemState.None,
                IsSharedFolder = dbItem != null && dbItem.IsSharedFolder,
                IsSharedFolderChild = dbItem != null && dbItem.IsSharedFolderChild,
                IsWritableShare = dbItem != null && dbItem.IsWritableShare
            };

            return result;
        }
        

        /// <summary>
        /// The copy keeps the server's values and only borrows the database state, None for items
        /// new to the database.
        /// </summary>
        private static SyncItem CreateSyncItemFromServerItem(SyncItem serverItem, SyncItem dbItem)
        {
            var result = new SyncItem
                             {
                                 Id = serverItem.Id,
                                 ParentId = serverItem.ParentId,
                                 Name = serverItem.Name,
                                 IsDirectory = serverItem.IsDirectory,
                                 Size = serverItem.Size,
                                 ModificationDateUtc = serverItem.ModificationDateUtc,
                                 MimeType = serverItem.MimeType,
                                 RelativePath = serverItem.RelativePath,
                                 MD5 = serverItem.MD5,
                                 SHA1 = serverItem.SHA1,
                                 State = dbItem != null ? dbItem.State : ItemState.None,
                                 IsSharedFolder = serverItem.IsSharedFolder,
                                 IsSharedFolderChild = serverItem.IsSharedFolderChild,
                                 IsWritableShare = serverItem.IsWritableShare
                             };

            return result;
        }

        /// <summary>
        /// A known directory is used as is, and its stored path makes it a known root.
        /// </summary>
        private SyncItem CreateSyncItemFromServerDirectoryChange(ServerDirectoryChange change)
        {
            SyncItem dbItem = _dbFactory.GetSyncDatabase().Items.GetById(change.ItemId);
            if (dbItem != null)
            {
                return dbItem;
            }

            // We create a dummy item that will have its ParentId set by GetLogicalPath() in the second part of the process
            return new SyncItem { Id = change.ItemId, IsDirectory = true };
        }

        /// <summary>
        /// Runs on the long-running queue task until _processQueue is cleared or an action reports
        /// a failure that must stop processing.
        /// </summary>
        private void ProcessQueue()
		{
			if (Thread.CurrentThread.Name == null)
			{
				Thread.CurrentThread.Name = "Queue processing";
			}

			var sw = new SpinWait();
			bool queueEmpty = true;
			while (_processQueue)
			{
				bool isTaken = false;
				try
				{
                    // TryEnter with spinning, instead of a blocking Enter, lets the loop notice a
                    // stop request while another holder keeps SyncLock.
                    while (!(isTaken = Monitor.TryEnter(SyncLock)))
					{
						if (!_processQueue)
						{
							break;
						}

						sw.SpinOnce();
					}

					if (!_processQueue)
					{
						break;
					}

                    using (var handle = _queueManager.GetNext())
                    {
                        // When the queue is found empty after work, standby is allowed again and
                        // the status drops back to Idle, or Analyzing if a scan is running. This
                        // happens once per transition, not on every poll.
                        if (handle == null)
                        {
                            if (!queueEmpty)
                            {
                                queueEmpty = true;

                                _system.AllowStandby();
                                Messenger.Default.Post(this, new SyncProgressEventArgs( _analyzing ? SyncStatus.Analyzing : SyncStatus.Idle));
                            }

                            sw.SpinOnce();
                            continue;
                        }

                        queueEmpty = false;
                        // Standby is prevented while actions run and allowed again when the queue
                        // empties or processing stops.
                        _system.PreventStandby();

                        ISyncAction action = handle.Action;

                        // Watcher events for the paths this action touches are ignored while it
                        // runs, so its own file changes do not come back as new actions.
                        using (IgnoreFileChanges(action.AffectedPaths))
                        {
                            // A handle that cannot be dequeued is skipped without running the
                            // action.
                            if (handle.Dequeue())
                            {
                                try
                                {
                                    if (!PerformAction(action))
                                    {
                                        // A false result, on device dissociation or authentication
                                        // failure, ends the whole loop. The finally block still
                                        // releases SyncLock.
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions that escape PerformAction, such as a missing item
                                    // id, are logged and reported. The loop moves on to the next
                                    // action.
                                    _log.Error(string.Format("Error processing action {0}", action), ex);
                                    Messenger.Default.Post(this, new MessageErrorEventArgs(ex, LocalizedStrings.UnknownErrorText));
                                }
                            }
                        }
                    }
				}
				finally
				{
					if (isTaken)
					{
                        Monitor.Exit(SyncLock);
					}
				}
			}
		}

        /// <summary>
        /// Returns false only when processing must stop. Results are written to the database after
        /// the try block, except for skipped, ignored and retried actions, which return early.
        /// </summary>
        private bool PerformAction(ISyncAction action)
        {
            ISyncDatabase db = _dbFactory.GetSyncDatabase();

            _log.InfoFormat("Performing action: {0}", action.DebugDescription);
            
            bool isNewItem = false;
            bool itemRemoved = false;
            SyncItem item = action.Item;

            try
            {
                // Check whether the file should be ignored
                if (ShouldIgnoreAction(action, true))
                {
                    // An action dropped by the full checks counts as finished for its change or
                    // the full-sync counter, so those can complete.
                    _log.DebugFormat("Skipping action '{0}' because ShouldIgnoredAction returned true", action);
                    _shellRequestManager.SetStatus(action.Item);
                    DecrementActionCount(action);
                    return true;
                }

                // Check whether the file operation should be carried out right now
                if (!action.ShouldExecute())
                {
                    // An action that decides not to run also counts as finished.
                    _log.DebugFormat("Skipping action '{0}' because ShouldExecute returned false", action);
                    _shellRequestManager.SetStatus(action.Item);
                    DecrementActionCount(action);
                    return true;
                }

                StorageInfo info = _storageInfo;
                // Actions are skipped while the quota is exceeded, except those marked
                // AllowedWhenQuotaExceeded. Setting the state to Error makes the persistence
                // step below record the failure state only.
                if (info.IsQuotaExceeded && !action.AllowedWhenQuotaExceeded)
                {
                    _log.InfoFormat("Skipping action '{0}' because the storage quota is exceeded", action);
                    LogUnsyncedItem(action,
                        new StorageQuotaExceededException(), UnsyncedCause.QuotaExceeded,
                        StringTemplate.Format(LocalizedStrings.NotTransfered_QuotaExceededTextFormat,
                            new {item.Name}));
                    item.State = ItemState.Error;
                    _shellRequestManager.SetError(item);
                    return true;
                }

                // With limited storage, an action needing more than the free space is refused
                // before running. For example, 80 required against 50 free.
                if (info.IsLimited && info.FreeSpace < action.SpaceRequired)
                {
                    _log.InfoFormat("Skipping action '{0}' because the remaining storage space is insufficient",
                        action);
                    LogUnsyncedItem(action, new NotEnoughSpaceException(), UnsyncedCause.NotEnoughSpace,
                        StringTemplate.Format(LocalizedStrings.NotTransfered_NotEnoughSpaceTextFormat,
                            new {item.Name}));
                    item.State = ItemState.Error;
                    _shellRequestManager.SetError(item);
                    return true;
                }

                // The posted progress carries the remaining queue count, and its TransferProgress
                // object is handed to Execute for updates during the transfer.
                var eventArgs = new SyncProgressEventArgs(SyncStatus.Synchronizing, _queueManager.Count, action.Description);
                Messenger.Default.Post(this, eventArgs);

                var resultingItemState = action.Execute(eventArgs.TransferProgress);

                // The state is read before the result overwrites it. An item in state None did not
                // exist in the database before this action, so success means adding it rather than
                // updating it.
                isNewItem = (item.State == ItemState.None);
                // A Deleted result means the database row must be removed instead of written.
                itemRemoved = (resultingItemState == ItemState.Deleted);
                item.State = resultingItemState;
                UpdateShellStatus(action, itemRemoved);

            }
            catch (FileInUseException)
            {
                // A file in use is re-enqueued with a retry time ten seconds ahead. Nothing is
                // persisted, and its counter is not decremented.
                _log.InfoFormat("File '{0}' is in use, will retry later", item.RelativePath);
                action.RetryTime = DateTime.UtcNow.AddSeconds(10);
                TryEnqueueAction(action);
                return true;
            }
            catch (DiskFullException e)
            {
                // Most failures below set Error, mark the shell and record an unsynced item. They
                // then fall through, so only the Error state is written to the database.
                _log.WarnFormat("Action '{0}' has failed because there isn't enough space on disk: {1}", action, e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action)
                              + Environment.NewLine + LocalizedStrings.DiskFullErrorText;
                LogUnsyncedItem(action, e, UnsyncedCause.FileErrorTemporarilyUnreadable, text);

            }
            catch (TransferCancelledException e)
            {
                _log.Warn($"Action '{action}' has been cancelled", e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferCancelledFormat, action);
                LogUnsyncedItem(action, e, UnsyncedCause.Interrupted, text);

            }
            catch (DeviceDissociatedException e)
            {
                // Device dissociation and authentication failures return false, which stops
                // ProcessQueue. Their Error state is not written.
                _log.ErrorFormat("Action '{0}' has failed because the device has been dissociated: {1}", action, e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                                Environment.NewLine + StringTemplate.Format(LocalizedStrings.DeviceDissociatedTextFormat, new { SoftwareInfo.ProductName });
                LogUnsyncedItem(action, e, UnsyncedCause.UnrecoverableError, text);
                return false;
            }
            catch (AuthenticationException e)
            {
                _log.ErrorFormat("Action '{0}' has failed because the client has been disconnected: {1}", action, e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action);
                LogUnsyncedItem(action, e, UnsyncedCause.UnrecoverableError, text);
                return false;
            }
            catch (StorageQuotaExceededException e)
            {
                // The quota and space failures refresh storage info with rescan allowed before
                // recording the item.
                RefreshStorageInfo(null, true);
                _log.WarnFormat("Action '{0}' has failed because the storage quota has been exceeded: {1}", action, e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                      Environment.NewLine + LocalizedStrings.UnsyncedCause_QuotaExceeded;
                LogUnsyncedItem(action, e, UnsyncedCause.QuotaExceeded, text);

            }
            catch (NotEnoughSpaceException e)
            {
                RefreshStorageInfo(null, true);
                _log.WarnFormat("Action '{0}' has failed because the remaining space is insufficient: {1}", action, e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                              Environment.NewLine + LocalizedStrings.UnsyncedCause_NotEnoughSpace;
                LogUnsyncedItem(action, e, UnsyncedCause.NotEnoughSpace, text);
            }
            catch (PaymentDefaultException e)
            {
                _log.WarnFormat("Action '{0}' has failed because a payment is required: {1}", action, e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                      Environment.NewLine + LocalizedStrings.AccountSuspendedPaymentRequiredText;
                LogUnsyncedItem(action, e, UnsyncedCause.PaymentRequired, text);
            }
            catch (InvalidNameException e)
            {
                _log.WarnFormat("Action '{0}' has failed because the name contains invalid characters", action);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                              Environment.NewLine + StringTemplate.Format(LocalizedStrings.UnsyncedCause_InvalidPathChars, new { item.Name });
                LogUnsyncedItem(action, e, UnsyncedCause.PathInvalidChars, text);
            }
            catch (PermissionDeniedException e)
            {
                _log.WarnFormat("Action '{0}' has failed because delete is forbidden", action);
                // A denied operation is treated as removed: state Deleted and itemRemoved make the
                // database step below delete the row.
                item.State = ItemState.Deleted;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                      Environment.NewLine + StringTemplate.Format(LocalizedStrings.UnsyncedCause_DeletedDenied, new { item.Name });
                LogUnsyncedItem(action, e, UnsyncedCause.FileErrorContentsUnreadable, text);
                itemRemoved = true;
            }
            catch (Exception e)
            {
                _log.Error(string.Format("Error performing action '{0}'", action), e);
                item.State = ItemState.Error;
                _shellRequestManager.SetError(item);
                string text = StringTemplate.Format(LocalizedStrings.TransferFailedFormat, action) +
                      Environment.NewLine + LocalizedStrings.UnknownErrorText;
                LogUnsyncedItem(action, e, UnsyncedCause.UnrecoverableError, text);
            }

            // Only items with an id are persisted. State Error records just the failure state.
            // For the other states the pair (new item, removed) decides: (false, true) deletes,
            // (true, true) writes nothing, (true, false) adds, and (false, false) updates.
            if (item.Id > 0)
            {
                // Every state except Error counts as success here. Success resets the one-minute
                // repeat tracking, completes the action's counter, adjusts storage, writes history
                // and clears any unsynced entry for the path.
                if (item.State != ItemState.Error)
                {
                    if (!isNewItem && itemRemoved)
                    {
                        // Item was removed
                        db.Items.Delete(item);
                    }
                    else
                    {
                        // An item that was new and immediately removed needs no database write.
                        if (isNewItem && itemRemoved)
                        {
                            // No need to add the item and then to remove it !
                        }
                        else if (itemRemoved)
                        {
                            db.Items.Delete(item);
                        }
                        else if (isNewItem)
                        {
                            // Item was newly added
                            db.Items.Add(item);
                        }
                        else
                        {
                            // Item was updated
                            db.Items.Update(item);
                        }
                    }

                    _lastUnsyncedCause = UnsyncedCause.None;
                    _lastUnsyncedTimeUtc = DateTime.MinValue.ToUniversalTime();
                    DecrementActionCount(action);
                    
                    UpdateStorageInfo(action);

                    // History and unsynced-entry cleanup failures are only logged, so they cannot
                    // undo a completed action.
                    try
                    {
                        LogSyncActionToHistory(action);
                    }
                    catch (Exception e)
                    {
                        _log.Error(string.Format("Error logging action '{0}' to history", action), e);
                    }

                    try
                    {
                        ClearUnsyncedItem(action);
                    }
                    catch (Exception e)
                    {
                        _log.Error(string.Format("Error removing '{0}' from unsynced items", action.Item), e);
                    }

                    _log.InfoFormat("Success: {0}", action.DebugDescription);
                }
                else
                {
                    // Since the action has failed, we must record the item state
                    db.Items.UpdateState(item.Id, item.State);
                }
            }
            else
            {
                // Reached when the item has no database id after the action, which is reported to
                // ProcessQueue as an error.
                throw new ItemNotFoundException("Sync action succeeded, but the item doesn't have a valid id");
            }

            return true;
        }

        private void UpdateShellStatus(ISyncAction action, bool delete)
        {
            // For renames and moves, the shell's cached status is moved to the new path before the
            // status is set or cleared.
            if (action is RenameOrMoveActionBase renameAction)
            {
                _shellRequestManager.UpdatePath(renameAction.OldRelativePath, action.Item.RelativePath);
            }

            if (delete)
            {
                _shellRequestManager.ClearStatus(action.Item);
            }
            else
            {
                _shellRequestManager.SetStatus(action.Item);
            }
        }

        private void DecrementActionCount(ISyncAction action)
        {
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            // Actions tied to a server change lower that change's stored counter. Full-sync
            // actions instead count down _fullSyncActionCount, and when it reaches zero the full
            // sync date is recorded.
            if (action.ChangeId != null)
            {
                db.ServerDirectoryChanges.DecrementActionCount(action.ChangeId.Value);
            }
            else if (action.IsCausedByFullSync && _fullSyncActionCount > 0)
            {
                if (--_fullSyncActionCount == 0)
                {
                    var syncInfo = db.SyncInfo.GetInfo();
                    syncInfo.LastFullSyncDateUtc = DateTime.UtcNow;
                    db.SyncInfo.SetInfo(syncInfo);
                }
            }
        }

        private void IncrementActionCount(ISyncAction action)
        {
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            // Only change-linked actions are counted one by one. PerformScan sets the full-sync
            // counter in bulk.
            if (action.ChangeId != null)
            {
                db.ServerDirectoryChanges.IncrementActionCount(action.ChangeId.Value);
            }
        }

        private void LogSyncActionToHistory(ISyncAction action)
        {
            HistoryEntry entry = action.CreateHistoryEntry();
            // Some actions produce no history entry. For those nothing is stored or posted.
            if (entry != null)
            {
                _dbFactory.GetSyncDatabase().OperationHistory.Add(entry);

                Messenger.Default.Post(this, new SyncOperationCompleteEventArgs(entry));
            }
        }

        /// <summary>
        /// Temporarily ignores file watchers events for the provided relative paths.
        /// </summary>
        /// <param name="relativePaths">The relative paths to ignore..</param>
        /// <returns>An <see cref="IDisposable"/> used to unsubscribe from the notifications.</returns>
        private IDisposable IgnoreFileChanges(IEnumerable<Tuple<string, bool>> relativePaths)
        {
            // The paths are copied once, so the same set is removed when the returned object is
            // disposed. Each path is added to every current watcher with its flag.
            var paths = relativePaths.ToArray();

            lock (_watchers)
            {
                foreach (IFileWatcher watcher in _watchers)
                {
                    foreach (Tuple<string, bool> p in paths)
                    {
                        watcher.AddToIgnoreList(p.Item1, p.Item2);
                    }
                }
            }

            // Removal goes by path only, under the same lock as the watcher list.
            return new DisposableAction(() =>
                                            {
                                                lock (_watchers)
                                                {
                                                    foreach (IFileWatcher watcher in _watchers)
                                                    {
                                                        foreach (Tuple<string, bool> p in paths)
                                                        {
                                                            watcher.RemoveFromIgnoreList(p.Item1);
                                                        }
                                                    }
                                                }
                                            });
        }

        /// <summary>
        /// Keyed by relative path, so any unsynced entry for the item's current path is removed on
        /// success.
        /// </summary>
        private void ClearUnsyncedItem(ISyncAction action)
        {
            _dbFactory.GetSyncDatabase().UnsyncedItems.Delete(action.Item.RelativePath);
        }

        private void LogUnsyncedItem(ISyncAction action, Exception ex, UnsyncedCause cause, string notificationMessage)
        {
            lock (_unsyncedItemLock)
            {
                // The quota flag only turns on here. Storage refreshes turn it off.
                _hasQuotaRelatedFailures |= cause.In(UnsyncedCause.NotEnoughSpace, UnsyncedCause.QuotaExceeded);

                string oldRelativePath = null;
                if (action is RenameOrMoveActionBase actionBase)
                {
                    oldRelativePath = actionBase.OldRelativePath;
                }
                
                var newItem = new UnsyncedItem
                                    {
                                        RelativePath = action.Item.RelativePath,
                                        OldRelativePath = oldRelativePath,
                                        IsDirectory = action.Item.IsDirectory,
                                        ActionKind = action.Kind,
                                        Direction = action.Direction,
                                        IsError = ex != null,
                                        Cause = cause,
                                        ErrorText = ex?.Message,
                                        DateUtc = DateTime.UtcNow,
                                        IsRead = false
                                    };

                var alertUser = true;

                ISyncDatabase db = _dbFactory.GetSyncDatabase();
                // One unsynced entry is kept per relative path. A new failure replaces the
                // existing entry.
                UnsyncedItem existingItem = db.UnsyncedItems.GetByPath(action.Item.RelativePath);
                if (existingItem != null)
                {
                    // The same failure was already recorded: don't alert the user again, unless it is an interruption
                    if (existingItem.Equals(newItem) && newItem.Cause != UnsyncedCause.Interrupted)
                    {
                        // The repeated entry keeps its read state and raises no alert.
                        // Interruptions always alert.
                        newItem.IsRead = existingItem.IsRead;
                        alertUser = false;
                    }

                    db.UnsyncedItems.Update(newItem);
                }
                else
                {
                    db.UnsyncedItems.Add(newItem);
                }

                if (alertUser)
                {
                    var showMessageBox = false;

                    DateTime now = DateTime.UtcNow;
                    // A second failure with the same cause within a minute of the first sets
                    // showMessageBox. For example, QuotaExceeded at 10:00:00 and again at 10:00:30
                    // shows a box. The same cause after the minute restarts the window, and a
                    // different cause replaces the tracked cause.
                    if (cause == _lastUnsyncedCause)
                    {
                        // A failure with the same cause occurring again within a minute is flagged
                        if (now < _lastUnsyncedTimeUtc.AddMinutes(1))
                        {
                            showMessageBox = true;
                        }
                        else
                        {
                            _lastUnsyncedTimeUtc = now;
                        }
                    }
                    else
                    {
                        _lastUnsyncedTimeUtc = now;
                        _lastUnsyncedCause = cause;
                    }

                    // Failures with an exception are posted as errors. Ignored files are posted
                    // with the file name only.
                    if (ex != null)
                    {
                        Messenger.Default.Post(this, new MessageErrorEventArgs(ex, notificationMessage, showMessageBox));
                    }
                    else
                    {
                        Messenger.Default.Post(this, new FileIgnoredEventArgs(action.Item.Name, notificationMessage, showMessageBox));
                    }
                }

                // The unsynced-item event is posted in every case, so lists refresh even when no
                // alert is raised.
                Messenger.Default.Post(this, new UnsyncedItemEventArgs(newItem, alertUser));
            }
        }

        /// <summary>
        /// The server has dissociated this device, so the logout wipes the stored credentials and
        /// the database.
        /// </summary>
        private void SyncClient_DeviceDissociated(object sender, EventArgs e)
        {
            Logout(LogoutCause.DeviceDissociated);
        }

        private void SyncClient_PasswordChanged(object sender, EventArgs e)
        {
            Logout(LogoutCause.PasswordChanged);
        }

        private void SyncClient_PaymentDefault(object sender, EventArgs e)
        {
            Logout(LogoutCause.PaymentDefault);
        }

        /// <summary>
        /// Connection changes do not alter sync state here. They are only forwarded to subscribers.
        /// </summary>
        private void SyncClient_ConnectionLost(object sender, EventArgs e)
        {
            Messenger.Default.Post(this, new ConnectionLostEventArgs());
        }

        private void SyncClient_ConnectionRestored(object sender, EventArgs e)
        {
            Messenger.Default.Post(this, new ConnectionRestoredEventArgs());
        }

        private void OnLoggedOut(LogoutCause cause)
        {
            Messenger.Default.Post(this, new LoggedOutEventArgs(cause));
        }

        /// <summary>
        /// Loads the shell's status cache from every database item after login.
        /// </summary>
        private void InitItemStatusCache()
        {
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            _shellRequestManager.InitItemsStatusCache(db.Items);
        }

        /// <summary>
        /// Ensures that the encryption key matches the security type.
        /// </summary>
        /// <remarks>If the security type is None, the security settings and encryption key are chosen by the user.
        /// The method also tries to automatically manage encryption key issues, for example if the stored encryption key is invalid</remarks>
        private bool EnsureValidEncryptionKey(SecurityType securityType, ref bool resetSync, out string encryptionKey)
        {
            // Auto needs nothing local. None means the account has no security yet, so the user
            // chooses it and a new key resets sync. Manual tries the stored key first and prompts
            // only if it is missing or wrong. A new key sets resetSync.
            encryptionKey = null;

            switch (securityType)
            {
                case SecurityType.Auto:
                    return true;

                case SecurityType.None:
                    if (ChooseEncryptionKey(out encryptionKey))
                    {
                        resetSync = true;
                        return true;
                    }

                    break;

                case SecurityType.Manual:
                    var settings = _settingsProvider.Settings;

                    if (!StringExtensions.IsNullOrEmpty(settings.EncryptionKey) && TrySetPassphrase(settings.EncryptionKey))
                    {
                        encryptionKey = settings.EncryptionKey;
                        return true;
                    }

                    if (PromptEncryptionKey(out encryptionKey))
                    {
                        resetSync = true;
                        return true;
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException("securityType");
            }

            return false;
        }

        /// <summary>
        /// Only a wrong passphrase turns into false. Other errors propagate to the caller.
        /// </summary>
        private bool TrySetPassphrase(string encryptionKey)
        {
            try
            {
                SetPassPhrase(encryptionKey);
                return true;
            }
            catch (WrongPassphraseException)
            {
                return false;
            }
        }

        private bool TrySetAccountSecurity(SecurityType securityType, string encryptionKey, out string errorText)
        {
            errorText = null;
            // A missing manual key is reported with a localized message, without calling the
            // server.
            if (securityType == SecurityType.Manual && StringExtensions.IsNullOrEmpty(encryptionKey))
            {
                errorText = LocalizedStrings.ManualKeyIsMandatory;
                return false;
            }

            try
            {
                SetAccountSecurity(securityType, encryptionKey);
                return true;
            }
            catch (PasswordRulesException)
            {
                // A rejected passphrase is turned into user-facing text so the prompt can be shown
                // again. Other failures are logged and rethrown.
                errorText = LocalizedStrings.ServerException_User_PasswordRules;
                return false;
            }
            catch (Exception ex)
            {
                _log.Error("Error setting account security", ex);
                throw;
            }
        }

        private bool ChooseEncryptionKey(out string encryptionKey)
        {
            encryptionKey = null;
            var args = new AccountSecurityChoiceEventArgs();

            // The same args object is posted again after each failed attempt, carrying the
            // previous error text. An unhandled post means the user gave up. Choosing None just
            // shows the prompt again.
            while (true)
            {
                args.Handled = false;
                Messenger.Default.Post(this, args);

                if (!args.Handled)
                {
                    break;
                }

                string tmpErrorText = null;
                if (args.SecurityType != SecurityType.None && TrySetAccountSecurity(args.SecurityType, args.EncryptionKey, out tmpErrorText))
                {
                    encryptionKey = args.EncryptionKey;
                    return true;
                }

                args.ErrorText = tmpErrorText;
            }

            return false;
        }

        private bool PromptEncryptionKey(out string encryptionKey)
        {
            encryptionKey = null;
            var args = new EncryptionKeyPromptEventArgs();

            // Each rejected key shows the prompt again with KeyIsInvalid set. An unhandled post
            // ends the loop with false.
            while (true)
            {
                args.Handled = false;
                Messenger.Default.Post(this, args);

                if (!args.Handled)
                {
                    break;
                }

                if (!StringExtensions.IsNullOrEmpty(args.EncryptionKey) && TrySetPassphrase(args.EncryptionKey))
                {
                    encryptionKey = args.EncryptionKey;
                    return true;
                }

                args.KeyIsInvalid = true;
            }

            return false;
        }

        /// <summary>
        /// Ensures that the sync folder is valid.
        /// </summary>
        private bool EnsureValidSyncFolder(ref bool resetSync, out string syncFolderPath)
        {
            Settings settings = _settingsProvider.Settings;

            syncFolderPath = settings.SyncFolder;
            // Stored per user id. It holds this user's sync path and whether that directory is
            // enabled.
            var info = _settingsProvider.GetConnectedMembersInfo(_accountInfo.UserId);

            // With no folder in the settings but an enabled stored path, that path is adopted and
            // saved.
            if (info != null && syncFolderPath.IsNullOrEmpty() && info.DirectoryEnable)
            {
                settings.SyncFolder = info.SyncPath;
                _settingsProvider.SaveSettings();
                syncFolderPath = settings.SyncFolder;
            }

            // The user is asked for a folder when none is set, no stored info exists, or the
            // stored directory is disabled. The settings are first filled with the default
            // directory, or the stored path, as the prompt's starting value.
            if (syncFolderPath.IsNullOrEmpty() || info == null || !info.DirectoryEnable)
            {
                if (info == null)
                {
                    settings.SyncFolder = _settingsProvider.GetDefaultSyncDirectory();
                }

                if (info != null && !info.DirectoryEnable)
                {
                    settings.SyncFolder = info.SyncPath;
                    _settingsProvider.SaveSettings();
                }

                var args = new SyncFolderChoiceEventArgs();
                Messenger.Default.Post(this, args);

                if (!args.Handled || StringExtensions.IsNullOrEmpty(args.SyncFolderPath))
                {
                    return false;
                }

                syncFolderPath = args.SyncFolderPath;

                // The chosen folder is written into the stored info in memory, so the else branch
                // below keeps it rather than the old path.
                if (info != null)
                {
                    info.SyncPath = syncFolderPath;
                }

                resetSync = true;
            }

            _displayRenameDirectory = false;

            // When the path is taken, according to IsSyncPathTaken, DisplayRenameDirectory is
            // raised and this user's stored path is reset. The method returns without creating the
            // folder or touching the shell.
            if (_settingsProvider.IsSyncPathTaken(_accountInfo.UserId, syncFolderPath))
            {
                _displayRenameDirectory = true;
                _settingsProvider.SaveConnectedMembersInfo(_accountInfo.UserId, "");
                info = _settingsProvider.GetConnectedMembersInfo(_accountInfo.UserId);
                return true;
            }

            // A first login stores the folder for this user. Otherwise the stored path wins, is
            // enabled and is saved to the settings.
            if (info == null)
            {
                _settingsProvider.SaveConnectedMembersInfo(_accountInfo.UserId, syncFolderPath);
                info = _settingsProvider.GetConnectedMembersInfo(_accountInfo.UserId);
            }
            else
            {
                syncFolderPath = info.SyncPath;
                _settingsProvider.EnableDirectoryOfConnectedMembersInfo(info);
                settings.SyncFolder = syncFolderPath;
                _settingsProvider.SaveSettings();
            }
            
            IDirectoryItem syncFolder = _fileSystem.GetDirectory(syncFolderPath);
            // A folder that had to be created has no synced content yet, so sync state is reset.
            if (!syncFolder.Exists())
            {
                syncFolder.Create();
                resetSync = true;
            }

            // Folder customization and the favorites shortcut run only on reset, and their
            // failures are only logged.
            if (resetSync)
            {
                try
                {
                    _shell.CustomizeSyncFolder(syncFolderPath);
                }
                catch (Exception ex)
                {
                    _log.Error("Error customizing sync folder", ex);
                }

                try
                {
                    _shell.CreateShortcutInFavorites(syncFolderPath);
                }
                catch (Exception ex)
                {
                    _log.Error("Error creating shortcut to sync folder", ex);
                }
            }

            return true;
        }

        /// <summary>
        /// The sync folder and every auto-upload directory are re-customized when the icon file
        /// they point to no longer exists. The favorites shortcut is recreated on the same rule.
        /// </summary>
        private void CheckAndFixIconsAfterMigration()
        {
            string syncFolder = _settingsProvider.Settings.SyncFolder;
            CheckAndFixFolderIcon(syncFolder, _shell.CustomizeSyncFolder);

            foreach (SyncItem folder in _dbFactory.GetSyncDatabase().Items.FindByMimeType(SpecialFolderMimeTypes.AutoUploadFolder).Where(i => i.IsDirectory))
            {
                string path = Path.Combine(syncFolder, folder.RelativePath);
                CheckAndFixFolderIcon(path, _shell.CustomizeAutoUploadFolder);
            }

            CheckAndFixShortcutIcon(syncFolder);
        }

        /// <summary>
        /// A missing icon path means there is nothing to repair. An existing icon file means no
        /// repair is needed.
        /// </summary>
        private void CheckAndFixShortcutIcon(string syncFolder)
        {
            string iconPath = _shell.GetFavoriteShortcutIcon();
            if (iconPath == null)
            {
                return;
            }

            if (_fileSystem.Exists(iconPath))
            {
                return;
            }

            _shell.CreateShortcutInFavorites(syncFolder);
        }

        private void CheckAndFixFolderIcon(string path, Action<string> customizeAction)
        {
            string iconPath = _shell.GetFolderIcon(path);
            if (iconPath == null)
            {
                return;
            }

            if (_fileSystem.Exists(iconPath))
            {
                return;
            }

            customizeAction.Invoke(path);
        }

        /// <summary>
        /// Builds one user notification from the remote-change actions gathered since the timer was
        /// last restarted.
        /// </summary>
        private void ServerNotificationTimerElapsed()
        {
            IList<ISyncAction> actions;
            // The list is drained under its lock, so actions added while the message is built wait
            // for the next run.
            lock (_pendingServerNotifications)
            {
                actions = _pendingServerNotifications.ToList();
                _pendingServerNotifications.Clear();
            }

            if (!actions.Any())
            {
                return;
            }

            // Remove duplicate text
            actions = actions
                .Reverse()
                .DistinctBy(a => a.Item.Name)
                .ToList();

            string message;
            // Exactly one shared-folder root gives shared-folder wording, for example "several
            // items changed in Team". Otherwise a single action uses its own message, and several
            // actions use the generic text.
            ICollection<SyncItem> sharedFolderRoots = GetSharedFolderRoots(actions.Select(a => a.Item));
            if (sharedFolderRoots.Count == 1 && sharedFolderRoots.First() != null)
            {
                SyncItem itemRoot = sharedFolderRoots.First();
                string text = StringTemplate.Format(
                    LocalizedStrings.InSharedFolderFormat,
                    new {Name = itemRoot.Name});

                if (actions.Count == 1)
                {
                    message = actions[0].GetNotificationMessage(text);
                }
                else
                {
                    message = StringTemplate.Format(
                        LocalizedStrings.SeveralItemsChangedInSharedFolderNotificationFormat,
                        new { Name = itemRoot.Name });
                }
            }
            else if (actions.Count == 1)
            {
                message = actions[0].GetNotificationMessage(LocalizedStrings.FromAnotherDevice);
            }
            else
            {
                message = LocalizedStrings.SeveralItemsChangedNotification;
            }

            var eventArgs = new ServerChangeNotificationEventArgs(message);
            Messenger.Default.Post(this, eventArgs);
        }

        /// <summary>
        /// Returns the item itself when it is a shared folder, and null when it is neither shared
        /// nor a shared child. Otherwise it walks up the parents: for child X under child Y under
        /// shared S, the result is S.
        /// </summary>
        private static SyncItem GetSharedFolderRoot(SyncItem item, Func<long, SyncItem> itemGetter)
        {
            if (item.IsSharedFolder)
            {
                return item;
            }

            if (!item.IsSharedFolderChild)
            {
                return null;
            }

            while (item.ParentId != null)
            {
                item = itemGetter(item.ParentId.Value);
                if (item.IsSharedFolder)
                {
                    return item;
                }
            }

            return null;
        }

        private void StartWatchingCrmNotifications()
        {
            // The first check waits one minute after login. Later checks run every twelve hours.
            var initialDelay = TimeSpan.FromMinutes(1);

            // The token is captured locally, so a later start with a new source does not affect
            // this loop.
            var cts = _crmNotificationPollingCancellationSource = new CancellationTokenSource();

            TaskHelper.StartNew(() => CrmNotificationPollingLoop(initialDelay, cts.Token), "CRM notification polling", TaskCreationOptions.LongRunning);
        }

        private void StopWatchingCrmNotifications()
        {
            _crmNotificationPollingCancellationSource?.Cancel();
        }

        public void MarkCrmNotificationAsRead(CrmNotification notification)
        {
            // Stored locally before the server call, so CheckCrmNotification skips it even if
            // marking it on the server fails. That call runs in the background, and its errors are
            // only logged.
            _dbFactory.GetSyncDatabase().CrmNotifications.Add(notification);

            TaskHelper.StartNew(() =>
                            {
                                try
                                {
                                    _syncClient.MarkCrmNotificationAsRead(notification.Id);
                                }
                                catch (Exception ex)
                                {
                                    _log.Error("Error while marking CRM notification as read", ex);
                                }
                            });
        }

        private void CrmNotificationPollingLoop(TimeSpan initialDelay, CancellationToken cancellationToken = default)
        {
            // Cancellation ends the loop at its next check, so stopping takes effect between
            // checks.
            Sleeper.Sleep(initialDelay, cancellationToken);
            while (!cancellationToken.IsCancellationRequested)
            {
                CheckCrmNotification();
                Sleeper.Sleep(TimeSpan.FromHours(12), cancellationToken);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so one failed check does not end the polling loop.
        /// </summary>
        private void CheckCrmNotification()
        {
            try
            {
                CrmNotification notification = _syncClient.GetCrmNotification();
                if (notification == null)
                {
                    return;
                }

                // Don't show notification if user has already seen it
                using (var db = _dbFactory.GetSyncDatabase())
                {
                    // A notification already stored as read is not posted again.
                    CrmNotification alreadyRead = db.CrmNotifications.GetById(notification.Id);
                    if (alreadyRead != null)
                    {
                        return;
                    }
                }

                Messenger.Default.Post(this, new CrmNotificationEventArgs(notification));
            }
            catch (Exception ex)
            {
                _log.Error("Error checking for CRM notification", ex);
            }
        }

        private void StartStoragePolling()
        {
            // Polls every two minutes. Each refresh may start a rescan when quota failures are
            // pending.
            var cts = _storagePollingCancellationSource = new CancellationTokenSource();

            TaskHelper.StartNew(() => StoragePollingLoop(cts.Token), "Storage polling", TaskCreationOptions.LongRunning);
        }

        private void StopStoragePolling()
        {
            _storagePollingCancellationSource?.Cancel();
        }

        private void StoragePollingLoop(CancellationToken cancellationToken = default)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                RefreshStorageInfo(null, true);
                Sleeper.Sleep(TimeSpan.FromMinutes(2), cancellationToken);
            }
        }

        /// <summary>
        /// The action adjusts the cached storage info in place, and a change is posted. If quota
        /// failures are pending and usage fell while the quota is no longer exceeded, a rescan
        /// retries them: for example, used space dropping from 10.2 GB to 9.8 GB.
        /// </summary>
        private void UpdateStorageInfo(ISyncAction action)
        {
            StorageInfo info = _storageInfo;
            var oldUsedSpace = info.UsedSpace;
            if (action.UpdateStorage(info))
            {
                Messenger.Default.Post(this, new StorageChangedEventArgs(info));
            }

            if (_hasQuotaRelatedFailures && info.UsedSpace < oldUsedSpace && !info.IsQuotaExceeded)
            {
                _hasQuotaRelatedFailures = false;
                StartRescan();
            }
        }

        /// <summary>
        /// Uses the given account info when present, and asks the server otherwise. The same
        /// space-freed test as UpdateStorageInfo can start a rescan when allowRescan is set.
        /// </summary>
        private void RefreshStorageInfo(AccountInfo accountInfo = null, bool allowRescan = true)
        {
            try
            {
                _log.Debug("Refreshing storage info");
                var info = _storageInfo;
                // With no earlier info, the old value is 0, so the first refresh can never trigger
                // a rescan.
                var oldUsedSpace = info?.UsedSpace ?? 0;

                if (accountInfo != null)
                {
                    info = accountInfo.GetStorageInfo();
                }
                else
                {
                    info = _syncClient.GetStorageInfo();
                }
                _storageInfo = info;

                Messenger.Default.Post(this, new StorageChangedEventArgs(info));
                
                if (allowRescan && _hasQuotaRelatedFailures && info.UsedSpace < oldUsedSpace && !info.IsQuotaExceeded)
                {
                    _hasQuotaRelatedFailures = false;
                    StartRescan();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error refreshing storage quota", ex);
                // Once any storage info exists, a failed refresh keeps the previous value. Only
                // the very first refresh rethrows.
                if (_storageInfo == null)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs in the background without waiting. PerformScan returns false right away if a scan
        /// is already running.
        /// </summary>
        private void StartRescan()
        {
            _log.Debug("Rescanning");
            TaskHelper.StartNew(() =>
                                    {
                                        return PerformScan();
                                    }, "Scan", TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Both MD5 and SHA1 must be present on both sides and equal. A missing hash on either side
        /// counts as a difference.
        /// </summary>
        private static bool HaveSameHashes(SyncItem x, SyncItem y)
        {
            return HaveSameHash(x, y, i => i.MD5) && HaveSameHash(x, y, i => i.SHA1);
        }

        private static bool HaveSameHash(SyncItem x, SyncItem y, Func<SyncItem, byte[]> hashGetter)
        {
            byte[] xHash = hashGetter(x);
            byte[] yHash = hashGetter(y);
            return xHash != null && yHash != null && ByteArrayComparer.Default.Equals(xHash, yHash);
        }

        /// <summary>
        /// Links a scan root or scanned item to the server change id that caused it, and tells the
        /// enumerators whether to descend. The change id is null for full-sync roots and error
        /// directories. The item reference is shared, so path fixes made during enumeration reach
        /// every holder.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Item} - Recurse: {Recurse} - ChangeId: {ChangeId}")]
        private class ScanItem
        {
            private readonly SyncItem _item;
            private readonly long? _changeId;
            private readonly bool _recurse;

            public ScanItem(SyncItem item, long? changeId, bool recurse)
            {
                _item = item;
                _changeId = changeId;
                _recurse = recurse;
            }

            public SyncItem Item => _item;

            public long? ChangeId => _changeId;

            public bool Recurse => _recurse;
        }
    }
}
