/*
 * Starts the app through AppHarness and checks, from the business side, the settings, sync folder
 * move, shell integration, updates, media import and plug-in loading. Services are always fetched
 * from ServiceLocator after each Start and never kept across starts. The constructor subscribes to
 * Messenger.Default, which every test instance shares, and each handler pushes the message into
 * one concurrent queue that tests read with LINQ or poll with SpinWait. Dispose removes exactly
 * those handlers before disposing the harness. The import handler also sets Abort from
 * _abortAfterCopying, so a test can stop an import after a chosen number of copied files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Telratro.Business;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Business.Configuration;
using Telratro.Core.Extensibility;
using Telratro.Core.Messages;
using Telratro.Utils;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Jobs 6, 13 to 15 and 18, business side, through the program's joining: settings, the shell
    /// service, updates, media import and plug-ins.
    /// </summary>
    public class AppServicesTests : IDisposable
    {
        private readonly AppHarness _app = new AppHarness();
        /// <summary>
        /// Handlers can run on threads other than the test's while the test reads the queue, so a
        /// ConcurrentQueue is used and no lock is needed; it holds messages of every run in the
        /// test, so checks count or take the last one.
        /// </summary>
        private readonly ConcurrentQueue<object> _messages = new ConcurrentQueue<object>();

        public AppServicesTests()
        {
            Messenger.Default.Subscribe<FileImportProgressEventArgs>(OnImportProgress);
            Messenger.Default.Subscribe<UpdateAvailableEventArgs>(OnMessage);
            Messenger.Default.Subscribe<UpdateDownloadProgressEventArgs>(OnMessage);
            Messenger.Default.Subscribe<ExitRequiredEventArgs>(OnMessage);
        }

        public void Dispose()
        {
            Messenger.Default.Unsubscribe<FileImportProgressEventArgs>(OnImportProgress);
            Messenger.Default.Unsubscribe<UpdateAvailableEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<UpdateDownloadProgressEventArgs>(OnMessage);
            Messenger.Default.Unsubscribe<ExitRequiredEventArgs>(OnMessage);
            _app.Dispose();
        }

        /// <summary>
        /// int.MaxValue keeps Abort false in practice, since CopiedFiles would have to reach it.
        /// </summary>
        private int _abortAfterCopying = int.MaxValue;

        private void OnImportProgress(object sender, FileImportProgressEventArgs e)
        {
            _messages.Enqueue(e);
            // Abort is assigned on every message, so it is false again whenever the condition
            // fails. With _abortAfterCopying 1, a Copying message with CopiedFiles 1 sets it true;
            // any other state always sets it false.
            e.Abort = e.State == FileImportProgressState.Copying && e.CopiedFiles >= _abortAfterCopying;
        }

        private void OnMessage(object sender, EventArgs e)
        {
            _messages.Enqueue(e);
        }

        private static T Service<T>() => ServiceLocator.Instance.GetService<T>();

        [Fact]
        public void TheSettingsFileOfInitSettingsIsLoadedAndTheMembersAreKept()
        {
            Directory.CreateDirectory(Path.Combine(_app.Root, "pc1"));
            // The variable is process-wide and stays set after this test; on Unix runtimes it is
            // the folder the .NET ApplicationData folder is read from.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_app.Root, "pc1"));
            // A Main without access modifiers is private, hence the NonPublic flag; Invoke wraps
            // the string array in an object array so it is passed as the single parameter.
            var main = Assembly.Load("InitSettings").GetType("InitSettings.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            // Password and key go in as Base64 of UTF-8, and the asserts after Start expect the
            // decoded text back, including the non-ASCII ä.
            main.Invoke(null, new object[] { new[] { "/file", Path.Combine(SoftwareInfo.AppDataPath, "settings.xml"), "/user", AppHarness.Email,
                "/pwd", Convert.ToBase64String(Encoding.UTF8.GetBytes("pässword")), "/key", Convert.ToBase64String(Encoding.UTF8.GetBytes("my key")), "/dir", "/data/sync" } });
            _app.Start("pc1");
            var provider = Service<ISettingsProvider>();
            Assert.Equal("pässword", provider.Settings.Password);
            Assert.Equal("my key", provider.Settings.EncryptionKey);
            Assert.Equal("/data/sync", provider.Settings.SyncFolder);
            // The server address is not among the arguments, yet must equal the harness server's.
            Assert.Equal(_app.Server.BaseUri, provider.Settings.ServerUri);
            Assert.EndsWith(SoftwareInfo.RootFolderName, provider.GetDefaultSyncDirectory());

            // First, as the settings screen saves before any login.
            provider.SaveConnectedMembersInfo(7, "/data/seven");
            provider.SaveConnectedMembersInfo(8, "/data/eight");
            provider.DisableDirectoryOfConnectedMembersInfo(8);
            provider.UpdatePathOfConnectedMembersInfo(7, "/data/seven-moved");
            // Member 7 now owns the moved path, so it is taken for member 8 but not for 7 itself;
            // this also shows the update replaced the old path.
            Assert.True(provider.IsSyncPathTaken(8, "/data/seven-moved"));
            Assert.False(provider.IsSyncPathTaken(7, "/data/seven-moved"));
            // Saves from two threads at once, as a logout raised by the server beside the user's own.
            Parallel.For(0, 40, i => provider.SaveSettings());

            // A second Start reloads from disk, so the asserts below prove the members, the moved
            // path and the disabled flag were persisted.
            _app.Start("pc1");
            provider = Service<ISettingsProvider>();
            Assert.Equal("pässword", provider.Settings.Password);
            Assert.Equal("/data/seven-moved", provider.GetConnectedMembersInfo(7).SyncPath);
            var eight = provider.GetConnectedMembersInfo(8);
            Assert.False(eight.DirectoryEnable);
            provider.EnableDirectoryOfConnectedMembersInfo(eight);
            Assert.True(provider.GetConnectedMembersInfo(8).DirectoryEnable);
        }

        [Fact]
        public void SyncGoesOnInTheMovedSyncFolder()
        {
            _app.Start("pc1");
            // A relative name is written inside the sync folder, as the read of SyncFolder below
            // shows, so the first sync uploads it.
            _app.Write("a.txt", "a");
            _app.LoginAndSync();
            string moved = Path.Combine(_app.Root, "moved-sync");

            // As the settings screen saves a new folder. A folder that already holds a file of
            // the same name is refused, and both files stay as they were.
            var sync = _app.SyncService;
            // The refused move, the real move, the settings save and the notification all happen
            // while sync is suspended; sync resumes only after all of them.
            sync.SuspendSync();
            _app.Write(Path.Combine(_app.Root, "taken", "a.txt"), "mine");
            // ThrowsAny accepts any exception type: only the refusal and the untouched files are
            // checked.
            Assert.ThrowsAny<Exception>(() => sync.MoveSyncFolder(Path.Combine(_app.Root, "taken")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(_app.Root, "taken", "a.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(_app.SyncFolder, "a.txt")));
            sync.MoveSyncFolder(moved);
            // The provider gets the new path under the account's user id before
            // NotifySettingsChanged is called.
            Service<ISettingsProvider>().SaveConnectedMembersInfo(sync.AccountInfo.UserId, moved);
            sync.NotifySettingsChanged();
            sync.ResumeSync();
            _app.WaitUntilIdle();
            // The old folder is gone, so the move removed it rather than copying it.
            Assert.False(Directory.Exists(_app.SyncFolder));
            // A file written only in the moved folder reaching the server shows sync now watches
            // there.
            _app.Write(Path.Combine(moved, "b.txt"), "b");
            _app.WaitUntilIdle();

            Assert.Equal("a", File.ReadAllText(Path.Combine(moved, "a.txt")));
            Assert.Contains("b.txt", _app.ServerPaths());
            Assert.Contains("a.txt", _app.ServerPaths());
        }

        [Fact]
        public void TheShellServiceWritesTheRegistryAndTheFolderFiles()
        {
            _app.Start("pc1");
            var shell = Service<IShellService>();
            // The per-user Run key; enabling LaunchOnStartup is expected to store ExecutablePath
            // under ProductName.
            const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            try
            {
                shell.LaunchOnStartup = true;
                Assert.True(shell.LaunchOnStartup);
                Assert.Equal(SoftwareInfo.ExecutablePath, Registry.CurrentUser.OpenSubKey(run).GetValue(SoftwareInfo.ProductName));
                shell.AutoImportOnDeviceConnected = true;
                Assert.True(shell.AutoImportOnDeviceConnected);

                // No sync has run in this test, so the folder is created before it is customized.
                Directory.CreateDirectory(_app.SyncFolder);
                shell.CustomizeSyncFolder(_app.SyncFolder);
                Assert.Equal(typeof(Telratro.ShellIntegration.ShellLink).Assembly.Location, shell.GetFolderIcon(_app.SyncFolder));
                Assert.Contains("InfoTip=", File.ReadAllText(Path.Combine(_app.SyncFolder, "desktop.ini")));
                // The favourites shortcut (ShellLink) needs Windows COM, which Mono lacks.
            }
            finally
            {
                // Turned off in finally so a failed assert does not leave the entry in the current
                // user's registry.
                shell.LaunchOnStartup = false;
                shell.AutoImportOnDeviceConnected = false;
            }
            Assert.False(shell.LaunchOnStartup);
            Assert.False(shell.AutoImportOnDeviceConnected);
        }

        [Fact]
        public void UpdatesAreFoundDownloadedAndInstalled()
        {
            string dataDir = _app.Server.Store.DataDir;
            // Any real file serves as the installer; the store resolves "file" relative to its
            // data folder and reads updates.json on every call.
            File.Copy(Assembly.Load("InitSettings").Location, Path.Combine(dataDir, "setup.exe"));
            File.WriteAllText(Path.Combine(dataDir, "updates.json"), new JArray(new JObject { ["code"] = "windows", ["version"] = "99.0", ["file"] = "setup.exe" }).ToString());
            _app.Start("pc1");
            var updates = Service<IUpdateManager>();

            // Before login, as the login screen checks.
            Assert.Equal("99.0", updates.CheckUpdate().Version);
            Service<ISettingsProvider>().Settings.UpdateCheckSettings = new UpdateCheckSettings { UseTestSettings = true, DelayBeforeCheck = 0 };
            updates.Start();
            // SpinUntil returns false on timeout instead of throwing; the Single assert then
            // fails, and it also fails if two messages arrived.
            SpinWait.SpinUntil(() => _messages.OfType<UpdateAvailableEventArgs>().Any(), TimeSpan.FromSeconds(30));
            Assert.Equal("99.0", _messages.OfType<UpdateAvailableEventArgs>().Single().UpdateInfo.Version);

            _app.LoginAndSync();
            // The asserts run straight after the call, so progress messages, one ExitRequired
            // message and disabled sync must already be there when it returns.
            updates.DownloadAndInstallUpdate("99.0");
            Assert.NotEmpty(_messages.OfType<UpdateDownloadProgressEventArgs>());
            Assert.Single(_messages.OfType<ExitRequiredEventArgs>());
            Assert.False(_app.SyncService.IsSyncEnabled);

            // What the installer leaves for the next start.
            File.WriteAllText(Path.Combine(SoftwareInfo.AppDataPath, "updated.txt"), "Telratro v1.2.3 ok");
            var previous = updates.GetPreviousVersion();
            Assert.Equal(new Version(1, 2, 3), previous.Version);
            Assert.Equal("ok", previous.Status);
            updates.ClearPreviousVersion();
            Assert.Null(updates.GetPreviousVersion());
        }

        [Fact]
        public void MediaIsImportedFromADeviceAndTheImportCanBeAborted()
        {
            // Two media files under DCIM and one text file at the device root, which must never
            // reach the server.
            string device = Path.Combine(_app.Root, "camera");
            Directory.CreateDirectory(Path.Combine(device, "DCIM"));
            File.WriteAllText(Path.Combine(device, "DCIM", "photo.jpg"), "jpeg");
            File.WriteAllText(Path.Combine(device, "DCIM", "video.mp4"), "mp4");
            File.WriteAllText(Path.Combine(device, "notes.txt"), "not media");
            _app.Start("pc1");
            _app.LoginAndSync();
            // Sync waits while the files are copied: under Mono the app, woken by the watcher, could
            // open a new file before the copy's emulated share check, which would then refuse it.
            _app.SyncService.SuspendSync();
            // The answer names the target folder, so files land in Camera/DCIM inside the sync
            // folder.
            _app.ImportTargetAnswer = "Camera";

            // The first import stops after one copied file, yet its last message is still
            // Complete.
            _abortAfterCopying = 1;
            Service<IFileImportManager>().ImportMediaFromDevice(device);
            SpinWait.SpinUntil(() => _messages.OfType<FileImportProgressEventArgs>().Any(m => m.State == FileImportProgressState.Complete), TimeSpan.FromSeconds(30));
            Assert.Single(Directory.GetFiles(Path.Combine(_app.SyncFolder, "Camera", "DCIM")));
            Assert.Equal(FileImportProgressState.Complete, _messages.OfType<FileImportProgressEventArgs>().Last().State);

            _abortAfterCopying = int.MaxValue;
            Service<IFileImportManager>().ImportMediaFromDevice(device);
            // The queue still holds the first run's Complete, so the wait is for a total of two.
            SpinWait.SpinUntil(() => _messages.OfType<FileImportProgressEventArgs>().Count(m => m.State == FileImportProgressState.Complete) == 2, TimeSpan.FromSeconds(30));
            var last = _messages.OfType<FileImportProgressEventArgs>().Last();
            // The second run counts only the single file the aborted run left, so it copies 1 of
            // 1.
            Assert.Equal(1, last.TotalFiles);
            Assert.Equal(1, last.CopiedFiles);
            // The files were copied while sync was suspended, so a full sync is forced before
            // resuming.
            _app.SyncService.ForceFullNextSync();
            _app.SyncService.ResumeSync();
            _app.WaitUntilIdle();
            // Server paths use '/' separators.
            Assert.Contains("Camera/DCIM/photo.jpg", _app.ServerPaths());
            Assert.Contains("Camera/DCIM/video.mp4", _app.ServerPaths());
            Assert.DoesNotContain("Camera/notes.txt", _app.ServerPaths());
        }

        [Fact]
        public void PluginsGetSyncProgressAndStatistics()
        {
            // As the program loads them: from the folder Plugins beside it, at the start of a new
            // process, where no SyncService is registered yet.
            ServiceLocator.Instance.Unregister<ISyncService>();
            string plugins = Path.Combine(SoftwareInfo.AppPath, "Plugins");
            Directory.CreateDirectory(plugins);
            // Overwrite is allowed so a copy already at that path does not stop the test.
            File.Copy(typeof(TestPlugin).Assembly.Location, Path.Combine(plugins, "TestPlugin.dll"), true);
            try
            {
                _app.Start("pc1");
            }
            finally
            {
                // The folder is deleted right after Start; the plug-in, already loaded, stays in
                // use.
                Directory.Delete(plugins, true);
            }
            _app.Write("a.txt", "12345");
            // Initialize stored the instance the host created in the static Last, the only way the
            // test can reach it.
            var plugin = TestPlugin.Last;
            Assert.NotNull(plugin);
            Assert.False(plugin.LoggedInAtStart);
            _app.LoginAndSync();

            Assert.Contains(SyncStatus.Idle, plugin.Statuses);
            Assert.True(plugin.Host.IsLoggedIn);
            Assert.Equal(2, plugin.Host.GetFileStatistics().FileCount);
        }

        public class TestPlugin : IPlugin
        {
            /// <summary>
            /// Static and shared by every test in the process; each Initialize replaces it, so it
            /// holds the last plug-in initialized.
            /// </summary>
            public static TestPlugin Last;
            public IPluginHost Host;
            public bool LoggedInAtStart;
            public readonly ConcurrentQueue<SyncStatus> Statuses = new ConcurrentQueue<SyncStatus>();

            public string Name => "Test plug-in";

            public Version Version => new Version(1, 0);

            public void Initialize(IPluginHost host)
            {
                LoggedInAtStart = host.IsLoggedIn;
                Host = host;
                Last = this;
                // Every status is queued, since the event may be raised on a thread other than the
                // test's.
                host.SyncProgress += (s, e) => Statuses.Enqueue(e.Status);
            }
        }
    }
}
