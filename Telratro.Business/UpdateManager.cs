/*
 * Schedules periodic update checks on a timer, reports available updates through the messenger,
 * and downloads and launches an installer. A check asks SyncClient, or answers from the settings
 * alone when test settings are on and give both a version and a path. The same test settings let
 * DownloadAndInstallUpdate copy a local file instead of downloading one. Installing stops the
 * timer first and restarts it through Start unless the exit request was posted, so checks resume
 * after any failure. GetPreviousVersion and ClearPreviousVersion read and delete the updated.txt
 * marker in the application data folder.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Pri.LongPath;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using Telratro.Core.Messages;
using static Telratro.Core.Services;
using Telratro.Utils;
using Telratro.Utils.Threading;

namespace Telratro.Business
{
    public class UpdateManager : IUpdateManager
    {
        // Inside namespace Telratro.Business these names would bind to the classes, not to the services.
        private static Core.ISettingsProvider SettingsProvider => Core.Services.SettingsProvider;
        private static Core.Business.ISyncService SyncService => Core.Services.SyncService;

        private static readonly ILog _log = LogManager.GetLogger(typeof(UpdateManager));
        private Timer _updateTimer;
        private bool _isDownloading;

        public void Start()
        {
            // By default the first check runs one day after Start and then daily. Test settings
            // can replace only the first delay, given in seconds; the period stays one day.
            var initialDelay = TimeSpan.FromDays(1);
            var period = TimeSpan.FromDays(1);

            var settings = SettingsProvider.Settings.UpdateCheckSettings;
            if (settings != null && settings.UseTestSettings)
            {
                if (settings.DelayBeforeCheck.HasValue)
                {
                    initialDelay = TimeSpan.FromSeconds(settings.DelayBeforeCheck.Value);
                }
            }

            // Ticks go to UpdateTimerTick, which uses the automatic check path, and that path
            // never rethrows.
            _updateTimer = new Timer(UpdateTimerTick, null, initialDelay, period);
        }

        public bool IsDownloading
        {
            get { return _isDownloading; }
            private set
            {
                _isDownloading = value;
                // Every assignment posts a progress message, even when the value is unchanged.
                Messenger.Default.Post(this, new UpdateDownloadProgressEventArgs());
            }
        }

        public AppIdentity GetPreviousVersion()
        {
            string fileName = GetUpdatedFileName();
            if (File.Exists(fileName))
            {
                var contents = File.ReadAllText(fileName).Trim();
                // For example, "MyApp v1.2.3 beta" gives Name "MyApp", Version 1.2.3 and Status
                // "beta". Without the trailing part, Status is an empty string. Text that does not
                // match gives null.
                var m = Regex.Match(contents, @"(?<name>.+) v(?<version>\d+(\.\d+)*)( (?<status>.+))?");
                if (m.Success)
                {
                    return new AppIdentity
                               {
                                   Name = m.Groups["name"].Value,
                                   Version = Version.Parse(m.Groups["version"].Value),
                                   Status = m.Groups["status"].Value
                               };
                }
            }

            return null;
        }

        public void ClearPreviousVersion()
        {
            var fileName = GetUpdatedFileName();
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        private static string GetUpdatedFileName()
        {
            string fileName = Path.Combine(SoftwareInfo.AppDataPath, "updated.txt");
            return fileName;
        }

        private void Stop()
        {
            _updateTimer.DisposeIfNotNull();
        }

        public SoftwareUpdateInfo CheckUpdate()
        {
            return CheckUpdate(false);
        }

        /// <summary>
        /// Cleared only when the test-settings branch returns null.
        /// </summary>
        private bool _isFirstUpdateCheck = true;

        private SoftwareUpdateInfo CheckUpdate(bool auto)
        {
            var settings = SettingsProvider.Settings.UpdateCheckSettings;
            if (settings != null && settings.UseTestSettings &&
                !settings.LatestVersion.IsNullOrEmpty() &&
                !settings.LatestVersionPath.IsNullOrEmpty())
            {
                // Example: with HideOnFirstCheck set, the first call skips to the null return and
                // clears the flag. The next call compares LatestVersion with the running version
                // and reports it only if it is greater.
                if (!_isFirstUpdateCheck || !settings.HideOnFirstCheck)
                {
                    Version latestVersion;
                    // An unparsable LatestVersion also ends in null, and the server is never
                    // contacted in this branch.
                    if (Version.TryParse(settings.LatestVersion, out latestVersion))
                    {
                        if (latestVersion > SoftwareInfo.Version)
                        {
                            var info = new SoftwareUpdateInfo
                                           {
                                               Version = settings.LatestVersion,
                                               ForceUpdate = settings.IsLatestVersionCritical
                                           };
                            // Only timer-driven checks post a notification; a manual check just
                            // returns the info.
                            if (auto)
                                NotifyUpdate(info);

                            return info;
                        }
                    }
                }

                _isFirstUpdateCheck = false;
                return null;
            }

            try
            {
                var info = SyncClient.CheckUpdate();
                if (info != null && auto)
                {
                    NotifyUpdate(info);
                }

                return info;
            }
            catch (Exception ex)
            {
                _log.Error("Error checking update", ex);
                // A manual check gets the exception; the timer path logs it and returns null, so
                // the timer callback does not throw.
                if (!auto)
                    throw;
                return null;
            }
        }

        private void UpdateTimerTick(object state)
        {
            CheckUpdate(true);
        }

        private void NotifyUpdate(SoftwareUpdateInfo info)
        {
            // The post is handed to TaskHelper.StartNew instead of running inline on the checking
            // thread.
            TaskHelper.StartNew(() =>
                                    {
                                        var args = new UpdateAvailableEventArgs(info);
                                        Messenger.Default.Post(this, args);
                                    });
        }

        public void DownloadAndInstallUpdate(string version)
        {
            bool exiting = false;
            // Stops automatic checks so that none run while this update is downloaded or
            // installed.
            Stop();

            try
            {
                IFileItem downloadedFile;
                try
                {
                    IsDownloading = true;
                    _log.InfoFormat("Downloading update {0}", version);

                    downloadedFile = FileSystem.GetTempFile();
                    var settings = SettingsProvider.Settings.UpdateCheckSettings;
                    if (settings != null && settings.UseTestSettings &&
                        settings.LatestVersion == version &&
                        !settings.LatestVersionPath.IsNullOrEmpty())
                    {
                        // MinimumDownloadDuration is in seconds and may be null: 3 becomes 3000
                        // ms, and null becomes 0. The delay starts before the copy, so the copy
                        // time counts toward the minimum.
                        var duration = settings.MinimumDownloadDuration*1000;
                        var task = TaskHelper.Delay(duration ?? 0);
                        File.Copy(settings.LatestVersionPath, downloadedFile.Path,
                                  true);
                        task.Wait();
                    }
                    else
                    {
                        SyncClient.DownloadUpdate(version, downloadedFile);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Error downloading update {0}", version), ex);
                    // Any failure in this phase surfaces as UpdateDownloadException, and any
                    // failure in the phase below as UpdateInstallException, so callers can tell
                    // the two phases apart.
                    throw new UpdateDownloadException(ex);
                }

                try
                {
                    // The temporary file gets an .exe extension before it is launched.
                    string exePath = Path.ChangeExtension(downloadedFile.Path, ".exe");
                    downloadedFile.MoveTo(exePath);

                    string args = "/SP- /verysilent";
                    _log.InfoFormat("Executing update {0}: {1} {2}", version, exePath, args);

                    // Holding SyncLock while sync is suspended and the installer starts keeps a
                    // sync pass from running alongside it. exiting becomes true only after the
                    // installer has been started.
                    lock (SyncService.SyncLock)
                    {
                        SyncService.SuspendSync();

                        // start installer
                        Shell.Run(exePath, args);

                        exiting = true;
                        Messenger.Default.Post(this, new ExitRequiredEventArgs());
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format("Error installing update {0}", version), ex);
                    throw new UpdateInstallException(ex);
                }
            }
            finally
            {
                IsDownloading = false;
                // If anything failed before the exit request, the timer is recreated, with the
                // normal initial delay.
                if (!exiting)
                {
                    Start();
                }
            }
        }
    }
}
