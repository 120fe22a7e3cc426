using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Telratro.Communication;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using Telratro.FileSystem;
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
        /// <summary>The answer to the import prompt, as ImportMediaPromptViewModel gives it; none declines.</summary>
        public string ImportTargetAnswer;
        public readonly ConcurrentQueue<string> KeyAnswers = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<object> Prompts = new ConcurrentQueue<object>();
        public readonly ConcurrentQueue<object> Messages = new ConcurrentQueue<object>();
        public string Device;
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private SyncStatus _status = SyncStatus.Suspended;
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
            Messenger.Default.Subscribe<UnsyncedItemEventArgs>(OnMessage);
            Messenger.Default.Subscribe<StorageChangedEventArgs>(OnMessage);
            Messenger.Default.Subscribe<AccessLinkEventArgs>(OnMessage);
            Messenger.Default.Subscribe<LoggedOutEventArgs>(OnMessage);
            Messenger.Default.Subscribe<EmailShareRequestEventArgs>(OnMessage);
            Messenger.Default.Subscribe<ImportMediaPromptEventArgs>(OnImportMediaPrompt);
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

        /// <summary>
        /// Waits until sync is idle and nothing has happened, since the call and since the last
        /// activity, for longer than the file watcher's and the server changes' delays.
        /// </summary>
        public void WaitUntilIdle(int quietSeconds = 5)
        {
            var watch = Stopwatch.StartNew();
            var start = DateTime.UtcNow;
            while (_status != SyncStatus.Idle || DateTime.UtcNow - (_lastActivity > start ? _lastActivity : start) < TimeSpan.FromSeconds(quietSeconds))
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
            // A new file is written beside the sync folder and moved in whole: Mono checks its
            // emulated share modes only after creating a file, so the app, woken by the watcher,
            // could open it first and the write would be refused.
            string target = File.Exists(path) ? path : Path.Combine(Root, Guid.NewGuid().ToString("N"));
            // The app may hold a file open for a moment (hashing it, or the upload's read lock);
            // the write is then tried again, as a user would.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    File.WriteAllText(target, content);
                    break;
                }
                catch (IOException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
            if (modifiedUtc != null)
                File.SetLastWriteTimeUtc(target, modifiedUtc.Value);
            if (target != path)
                File.Move(target, path);
            return path;
        }

        /// <summary>
        /// Renames or moves as a file manager does, with one rename (Mono's File.Move links and
        /// unlinks, which a watcher sees as a new file and a deleted one).
        /// </summary>
        public void Move(string relativePath, string newRelativePath)
        {
            using (var mv = Process.Start("mv", "\"" + Path.Combine(SyncFolder, relativePath) + "\" \"" + Path.Combine(SyncFolder, newRelativePath) + "\""))
            {
                mv.WaitForExit();
            }
        }

        /// <summary>The account's paths on the server, outside the recycle bin, with '/' separators.</summary>
        public string[] ServerPaths()
        {
            lock (Server.Store.Sync)
            {
                return Server.Store.State.Items
                    .Select(i => Server.Store.LogicalPath(i))
                    .Where(path => path.Count > 0 && !path.Any(i => i.InBin))
                    .Select(path => string.Join("/", path.Select(i => i.Name)))
                    .OrderBy(p => p, StringComparer.Ordinal).ToArray();
            }
        }

        /// <summary>The paths in this device's sync folder, with '/' separators.</summary>
        public string[] LocalPaths()
        {
            return Directory.GetFileSystemEntries(SyncFolder, "*", SearchOption.AllDirectories)
                .Select(p => p.Substring(SyncFolder.Length + 1))
                .OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        /// <summary>Another device of the account, which changes the server's files through its own client.</summary>
        public SyncClient OtherDevice()
        {
            var client = new SyncClient();
            client.Login(Email, Password, false);
            return client;
        }

        /// <summary>Uploads a file through <paramref name="client"/> into the folder <paramref name="parentId"/>.</summary>
        public SyncItem Upload(SyncClient client, long parentId, string name, string content)
        {
            string source = Path.Combine(Root, "upload-" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(source, content);
            var item = new SyncItem { ParentId = parentId, Name = name, Size = content.Length, ModificationDateUtc = DateTime.UtcNow };
            client.UploadItem(item, new FileSystemProvider().GetFile(source), new TransferProgress());
            return item;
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

        private void OnImportMediaPrompt(object sender, ImportMediaPromptEventArgs e)
        {
            Messages.Enqueue(e);
            e.Handled = true;
            e.Import = ImportTargetAnswer != null;
            e.TargetDirectoryName = ImportTargetAnswer ?? e.TargetDirectoryName;
        }

        private void OnMessage(object sender, EventArgs e)
        {
            Messages.Enqueue(e);
        }

        private void OnSyncProgress(object sender, SyncProgressEventArgs e)
        {
            Messages.Enqueue(e.Status);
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
            Messenger.Default.Unsubscribe<UnsyncedItemEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<StorageChangedEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<AccessLinkEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<LoggedOutEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<EmailShareRequestEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<ImportMediaPromptEventArgs>(OnImportMediaPrompt);
            Server.Stop();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // A background thread of the stopped services may still have been writing.
                Thread.Sleep(1000);
                Directory.Delete(Root, true);
            }
        }
    }
}
