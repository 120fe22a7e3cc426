using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using Telratro.Utils;

namespace Telratro.Tests
{
    /// <summary>
    /// The program's non-UI joining (Bootstrapper.RegisterServices) against stubs/StorageServer on a free
    /// loopback port, which the appSetting defaultServerUrl names as in the program's App.config. Each
    /// "device" has its own application data folder (XDG_CONFIG_HOME) and sync folder; the prompts are
    /// answered as LoginViewModel does.
    /// </summary>
    internal sealed class AppHarness : IDisposable
    {
        public const string Email = "ann@example.test";
        public const string Password = "secret1";

        public readonly string Root = Path.Combine(Path.GetTempPath(), "telratro-app-" + Guid.NewGuid().ToString("N"));
        public readonly StorageServer.Server Server;
        public readonly ConcurrentQueue<HistoryEntry> Operations = new ConcurrentQueue<HistoryEntry>();
        public SecurityType SecurityAnswer = SecurityType.Auto;
        public string PassPhraseAnswer;
        public readonly ConcurrentQueue<string> KeyAnswers = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<object> Prompts = new ConcurrentQueue<object>();
        public string Device;
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private SyncStatus _status = SyncStatus.Stopped;
        private DateTime _lastActivity = DateTime.UtcNow;

        public AppHarness(JObject account = null)
        {
            Directory.CreateDirectory(Path.Combine(Root, "server"));
            account = account ?? new JObject();
            account["email"] = Email;
            account["password"] = Password;
            File.WriteAllText(Path.Combine(Root, "server", "accounts.json"), new JArray(account).ToString());
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = new StorageServer.Server(port, Path.Combine(Root, "server")) { LongPollTimeout = TimeSpan.FromSeconds(5) };
            Server.Start();
            // The test host's configuration, as Mono's ConfigurationManager keeps it, gets the appSetting.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            configuration.AppSettings.Settings.Remove("defaultServerUrl");
            configuration.AppSettings.Settings.Add("defaultServerUrl", Server.BaseUri);
            Messenger.Default.Subscribe<SyncFolderChoiceEventArgs>(OnSyncFolderChoice);
            Messenger.Default.Subscribe<AccountSecurityChoiceEventArgs>(OnAccountSecurityChoice);
            Messenger.Default.Subscribe<EncryptionKeyPromptEventArgs>(OnEncryptionKeyPrompt);
            Messenger.Default.Subscribe<SyncProgressEventArgs>(OnSyncProgress);
            Messenger.Default.Subscribe<SyncOperationCompleteEventArgs>(OnOperationComplete);
        }

        public ISyncService SyncService => ServiceLocator.Instance.GetService<ISyncService>();

        public Settings Settings => ServiceLocator.Instance.GetService<ISettingsProvider>().Settings;

        public string SyncFolder => Path.Combine(Root, Device + "-sync");

        /// <summary>Starts the program's services as a new run on the device's application data.</summary>
        public void Start(string device)
        {
            Stop();
            Device = device;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, device));
            Bootstrapper.RegisterServices();
        }

        public void Stop()
        {
            if (Device == null)
                return;
            if (SyncService.IsLoggedIn)
                SyncService.Logout();
            ((IDisposable)SyncService).Dispose();
            Device = null;
        }

        public void Login(string password = Password)
        {
            SyncService.Login(Settings.Email ?? Email, password, true);
        }

        /// <summary>Logs in, resumes sync and waits for it to settle; the operations are this run's.</summary>
        public void LoginAndSync()
        {
            while (Operations.TryDequeue(out _))
            {
            }
            Login();
            SyncService.ResumeSync();
            WaitUntilIdle();
        }

        /// <summary>Waits until sync has been idle, with no operation, for the server-change delay and more.</summary>
        public void WaitUntilIdle(int quietSeconds = 5)
        {
            var watch = Stopwatch.StartNew();
            while (_status != SyncStatus.Idle || DateTime.UtcNow - _lastActivity < TimeSpan.FromSeconds(quietSeconds))
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(60))
                    throw new TimeoutException("Sync did not become idle; status " + _status);
                Thread.Sleep(100);
            }
        }

        public string Write(string relativePath, string content, DateTime? modifiedUtc = null)
        {
            string path = Path.Combine(SyncFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            if (modifiedUtc != null)
                File.SetLastWriteTimeUtc(path, modifiedUtc.Value);
            return path;
        }

        private void OnSyncFolderChoice(object sender, SyncFolderChoiceEventArgs e)
        {
            Prompts.Enqueue(e);
            e.Handled = true;
            e.SyncFolderPath = SyncFolder;
        }

        private void OnAccountSecurityChoice(object sender, AccountSecurityChoiceEventArgs e)
        {
            Prompts.Enqueue(e.ErrorText);
            // Shown an error, the user cancels.
            e.Handled = e.ErrorText == null;
            e.SecurityType = SecurityAnswer;
            e.EncryptionKey = PassPhraseAnswer;
        }

        private void OnEncryptionKeyPrompt(object sender, EncryptionKeyPromptEventArgs e)
        {
            Prompts.Enqueue(e.KeyIsInvalid);
            e.Handled = KeyAnswers.TryDequeue(out string key);
            e.EncryptionKey = key;
        }

        private void OnSyncProgress(object sender, SyncProgressEventArgs e)
        {
            _status = e.Status;
            _lastActivity = DateTime.UtcNow;
        }

        private void OnOperationComplete(object sender, SyncOperationCompleteEventArgs e)
        {
            Operations.Enqueue(e.Entry);
            _lastActivity = DateTime.UtcNow;
        }

        public void Dispose()
        {
            Stop();
            Messenger.Default.Unsubscribe<SyncFolderChoiceEventArgs>(OnSyncFolderChoice);
            Messenger.Default.Unsubscribe<AccountSecurityChoiceEventArgs>(OnAccountSecurityChoice);
            Messenger.Default.Unsubscribe<EncryptionKeyPromptEventArgs>(OnEncryptionKeyPrompt);
            Messenger.Default.Unsubscribe<SyncProgressEventArgs>(OnSyncProgress);
            Messenger.Default.Unsubscribe<SyncOperationCompleteEventArgs>(OnOperationComplete);
            Server.Stop();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            Directory.Delete(Root, true);
        }
    }
}
