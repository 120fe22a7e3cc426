/*
 * Tests SyncClient directly against a StorageServer.Server hosted in this process. Each test
 * instance gets a new temporary data folder seeded with one account, a free loopback port, and a
 * TestSettingsProvider in the ServiceLocator whose ServerUri points at that port. Clients made
 * through NewClient are tracked, so Dispose logs them all out before it stops the server and
 * deletes the folder. Helpers upload bytes from temporary copies, create folders, record progress
 * reports and carry long-poll changes across threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Telratro.Communication;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Core.Exceptions;
using Telratro.FileSystem;
using Telratro.Utils;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Test classes in the "SyncClient" collection run one at a time, since each registers its
    /// provider in the process-wide ServiceLocator.
    /// </summary>
    [CollectionDefinition("SyncClient", DisableParallelization = true)]
    public class SyncClientCollection
    {
    }

    /// <summary>
    /// SyncClient against stubs/StorageServer started here on a free loopback port with a temporary data
    /// folder; the client finds the server through the settings registered in the ServiceLocator.
    /// </summary>
    [Collection("SyncClient")]
    public class SyncClientTests : IDisposable
    {
        private const string Email = "ann@example.test";
        /// <summary>
        /// The non-ASCII character means login must carry the password unchanged to match the
        /// account file.
        /// </summary>
        private const string Password = "pässword";

        /// <summary>
        /// A GUID suffix gives each test instance its own data folder, so files from one test never
        /// reach another.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "SyncClientTests-" + Guid.NewGuid().ToString("N"));
        private readonly int _port;
        private StorageServer.Server _server;
        private readonly List<SyncClient> _clients = new List<SyncClient>();
        private readonly FileSystemProvider _fileSystem = new FileSystemProvider();

        /// <summary>
        /// Only Settings is read by the client here; every other member throws
        /// NotSupportedException, so an unexpected call fails the test at once.
        /// </summary>
        private class TestSettingsProvider : ISettingsProvider
        {
            public Settings Settings { get; } = new Settings();
            public void ReloadSettings() { }
            public void SaveSettings() { }
            public string GetDefaultSyncDirectory() => throw new NotSupportedException();
            public MemberSetting GetConnectedMembersInfo(long userId) => throw new NotSupportedException();
            public MemberSetting SaveConnectedMembersInfo(long userId, string syncFolderPath) => throw new NotSupportedException();
            public void UpdatePathOfConnectedMembersInfo(long userId, string newSyncPath) => throw new NotSupportedException();
            public void DisableDirectoryOfConnectedMembersInfo(long userId) => throw new NotSupportedException();
            public void EnableDirectoryOfConnectedMembersInfo(MemberSetting connectedMember) => throw new NotSupportedException();
            public bool IsSyncPathTaken(long userId, string syncPath) => throw new NotSupportedException();
        }

        public SyncClientTests()
        {
            Directory.CreateDirectory(_dir);
            // The account has 300000 bytes of space, 3 login attempts and a 1000-byte limit for
            // mp4 files; the quota and login tests rely on these numbers.
            File.WriteAllText(Path.Combine(_dir, "accounts.json"), new JArray(new JObject
            {
                ["email"] = Email, ["password"] = Password, ["firstName"] = "Ann", ["lastName"] = "Example",
                ["maxSpace"] = 300000, ["maxLoginAttempts"] = 3,
                ["fileSizeLimits"] = new JArray(new JObject { ["typeName"] = "Video", ["maxFileSize"] = 1000, ["extensions"] = new JArray("mp4") })
            }).ToString());
            // Binding to port 0 lets the OS choose a free port. The listener is stopped again so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            StartServer();
            var provider = new TestSettingsProvider();
            provider.Settings.ServerUri = "http://127.0.0.1:" + _port;
            // Must be registered before any SyncClient is created, since the client finds the
            // server through these settings.
            ServiceLocator.Instance.Register<ISettingsProvider>(provider);
        }

        public void Dispose()
        {
            // Clients log out while the server is still running; the folder is deleted last, after
            // the server has released it.
            _clients.ForEach(c => c.Logout());
            _server.Stop();
            Directory.Delete(_dir, true);
        }

        private void StartServer()
        {
            // A one-second long-poll timeout keeps empty rounds short. The long-poll test relies
            // on this when it sleeps 1.5 seconds.
            _server = new StorageServer.Server(_port, _dir) { LongPollTimeout = TimeSpan.FromSeconds(1) };
            _server.Start();
        }

        private SyncClient NewClient()
        {
            // The short retry delay keeps the reconnect test within its few-second waits.
            var client = new SyncClient { RetryDelay = TimeSpan.FromMilliseconds(200) };
            _clients.Add(client);
            return client;
        }

        private SyncClient LoggedIn()
        {
            var client = NewClient();
            client.Login(Email, Password, false);
            return client;
        }

        private string WriteFile(string name, byte[] bytes)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Writes the bytes to a new randomly named file in the data folder and uploads that file.
        /// UploadItem fills in Id, MD5 and SHA1 on the returned item. The fixed UTC modification
        /// time lets the listing test compare it exactly.
        /// </summary>
        private SyncItem Upload(SyncClient client, long parentId, string name, byte[] bytes, Core.IProgress<double?> progress = null)
        {
            var item = new SyncItem { ParentId = parentId, Name = name, ModificationDateUtc = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            client.UploadItem(item, _fileSystem.GetFile(WriteFile(Guid.NewGuid().ToString("N"), bytes)), progress ?? new Progress());
            return item;
        }

        private SyncItem Folder(SyncClient client, long parentId, string name)
        {
            // Folders use the current time because no test reads it back.
            var folder = new SyncItem { ParentId = parentId, Name = name, IsDirectory = true, ModificationDateUtc = DateTime.UtcNow };
            client.CreateFolder(folder);
            return folder;
        }

        /// <summary>
        /// Records every reported value. OnReport lets a test act in the middle of a transfer; the
        /// quota test uses it to cancel on the first report.
        /// </summary>
        private class Progress : Core.IProgress<double?>
        {
            public readonly List<double?> Values = new List<double?>();
            public Action OnReport;
            public void Report(double? value)
            {
                Values.Add(value);
                OnReport?.Invoke();
            }
        }

        [Fact]
        public void LoginReadsConfigAndWrongPasswordsCountUpToTheLock()
        {
            var client = NewClient();
            var info = client.Login(Email, Password, false);
            Assert.Equal(Email, info.UserMail);
            // UserName joins the account's first and last names with a space.
            Assert.Equal("Ann Example", info.UserName);
            Assert.Equal(SecurityType.None, info.SecurityType);
            Assert.Equal(300000, info.GetStorageInfo().MaxSpace);
            Assert.Contains("mp4", info.FileSizeLimits.ByType.Single().Extensions);
            Assert.NotNull(client.GetAccount());
            Assert.True(client.GetStorageInfo().IsLimited);

            // Each wrong password uses a fresh client and reports attempts 1, 2 and 3 out of 3.
            // After the third, even the correct password throws AccountLockedException.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                var ex = Assert.Throws<AuthenticationException>(() => NewClient().Login(Email, "wrong", false));
                Assert.Equal(attempt, ex.LoginAttempts);
                Assert.Equal(3, ex.MaxLoginAttempts);
            }
            Assert.Throws<AccountLockedException>(() => NewClient().Login(Email, Password, false));
        }

        [Fact]
        public void ItemsGoThroughCreateUploadListDownloadRenameMoveDeleteAndChanges()
        {
            var client = LoggedIn();
            var root = client.GetAccountInfo();
            var docs = Folder(client, root.RootItemId, "Docs");
            var other = Folder(client, root.RootItemId, "Other");
            // "docs" differs from "Docs" only in case and is still refused, so names are compared
            // case-insensitively.
            Assert.Throws<EntityNameAlreadyInUseException>(() => Folder(client, root.RootItemId, "docs"));

            // Multiplying by 7 gives bytes that vary, so a chunk out of place would change the
            // hashes and the downloaded content.
            var bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            var progress = new Progress();
            var file = Upload(client, docs.Id, "Zürich report.bin", bytes, progress);
            Assert.True(file.Id > 0);
            // The last progress report is exactly 1.0 once the upload completes.
            Assert.Equal(1.0, progress.Values.Last());
            Assert.Equal(MD5.Create().ComputeHash(bytes), file.MD5);
            Assert.Equal(SHA1.Create().ComputeHash(bytes), file.SHA1);

            var listed = client.GetItems(docs.Id).Single();
            Assert.Equal("Zürich report.bin", listed.Name);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), listed.ModificationDateUtc);
            var target = _fileSystem.GetFile(Path.Combine(_dir, "downloaded"));
            client.DownloadItem(listed, target, new Progress());
            Assert.Equal(bytes, File.ReadAllBytes(target.Path));

            file.Name = "renamed.bin";
            client.RenameItem(file);
            file.ParentId = other.Id;
            client.MoveItem(file);
            Assert.Empty(client.GetItems(docs.Id));
            // The logical path runs from below the root down to the item. The root itself is not
            // listed.
            Assert.Equal(new[] { "Other", "renamed.bin" }, client.GetLogicalPath(file.Id).Select(i => i.Name));

            // Taken after the move, so only the deletion's change follows.
            var sinceMove = client.GetAccountInfo().LastChangeId;
            client.DeleteItem(file.Id);
            Assert.Empty(client.GetItems(other.Id));
            // The deleted file's 200000 bytes now count toward the recycle bin.
            Assert.Equal(bytes.Length, client.GetStorageInfo().RecycleBinSize);
            var change = client.GetChangesSince(sinceMove).Single();
            Assert.Equal(other.Id, change.ItemId);
            // The change is reported on the parent folder, with that folder's path, not on the
            // deleted file.
            Assert.Equal("Other", change.Path);

            // A second delete of the same id, an unknown id 4242 and a name containing ':' each
            // fail with their own exception.
            Assert.Throws<ItemNotFoundException>(() => client.DeleteItem(file.Id));
            Assert.Throws<ItemNotFoundException>(() => client.GetItems(4242));
            Assert.Throws<InvalidNameException>(() => Folder(client, root.RootItemId, "a:b"));
        }

        [Fact]
        public void LongPollRaisesDirectoryChangedAfterAnotherClientsUpload()
        {
            var listener = LoggedIn();
            var rootId = listener.GetAccountInfo().RootItemId;
            var changes = new BlockingQueue();
            // Runs on the client's listening thread. Setting Handled and queueing the changes lets
            // the test thread wait on them.
            listener.DirectoryChanged += (s, e) =>
            {
                e.Handled = true;
                changes.Add(e.Changes.ToList());
            };
            listener.StartListeningToServerChanges();
            Thread.Sleep(1500); // one empty long-poll round first

            var uploader = LoggedIn();
            var folder = Folder(uploader, rootId, "Shared");
            Upload(uploader, folder.Id, "a.txt", Encoding.UTF8.GetBytes("a"));

            // Takes at most two changes, waiting up to 10 seconds for each. Creating the folder
            // changes the root, and uploading into it changes the folder, so they arrive in that
            // order with rising change ids.
            var seen = changes.Take(TimeSpan.FromSeconds(10)).Concat(changes.Take(TimeSpan.FromSeconds(10))).ToList();
            Assert.Equal(new[] { rootId, folder.Id }, seen.Select(c => c.ItemId));
            Assert.True(seen[0].Id < seen[1].Id);
            listener.StopListeningToServerChanges();
        }

        /// <summary>
        /// Hands changes from the event thread to the test thread. Add enqueues under the lock and
        /// wakes waiters. Take waits once, up to the timeout, if the queue is empty, then returns
        /// one change or an empty sequence.
        /// </summary>
        private class BlockingQueue
        {
            private readonly Queue<ServerDirectoryChange> _queue = new Queue<ServerDirectoryChange>();

            public void Add(IEnumerable<ServerDirectoryChange> changes)
            {
                lock (_queue)
                {
                    foreach (var c in changes)
                        _queue.Enqueue(c);
                    Monitor.PulseAll(_queue);
                }
            }

            public IEnumerable<ServerDirectoryChange> Take(TimeSpan timeout)
            {
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        Monitor.Wait(_queue, timeout);
                    return _queue.Count == 0 ? Enumerable.Empty<ServerDirectoryChange>() : new[] { _queue.Dequeue() };
                }
            }
        }

        [Fact]
        public void QuotaLimitsAndCancelledTransfers()
        {
            var client = LoggedIn();
            var rootId = client.GetAccountInfo().RootItemId;
            // 400000 bytes exceeds the 300000-byte space. The 2000-byte mp4 exceeds the 1000-byte
            // video limit. Both are refused with NotEnoughSpaceException.
            Assert.Throws<NotEnoughSpaceException>(() => Upload(client, rootId, "big.bin", new byte[400000]));
            Assert.Throws<NotEnoughSpaceException>(() => Upload(client, rootId, "clip.mp4", new byte[2000]));
            // Exactly 300000 bytes is accepted and fills the quota.
            Upload(client, rootId, "full.bin", new byte[300000]);
            // Once the quota is full, even one byte is refused, but with
            // StorageQuotaExceededException instead.
            Assert.Throws<StorageQuotaExceededException>(() => Upload(client, rootId, "one.bin", new byte[1]));
            Assert.True(client.GetStorageInfo().FreeSpace <= 0);

            var progress = new Progress();
            // Cancels on the first progress report, so the download throws after exactly one
            // recorded value.
            progress.OnReport = client.CancelCurrentTransfer;
            var file = client.GetItems(rootId).Single();
            Assert.Throws<TransferCancelledException>(() => client.DownloadItem(file, _fileSystem.GetFile(Path.Combine(_dir, "part")), progress));
            Assert.Single(progress.Values);
            // The cancellation persists: the next download fails at once. Only ResumeTransfers
            // lets the third download write all 300000 bytes.
            Assert.Throws<TransferCancelledException>(() => client.DownloadItem(file, _fileSystem.GetFile(Path.Combine(_dir, "part")), new Progress()));
            client.ResumeTransfers();
            client.DownloadItem(file, _fileSystem.GetFile(Path.Combine(_dir, "part")), new Progress());
            Assert.Equal(300000, new FileInfo(Path.Combine(_dir, "part")).Length);
        }

        [Fact]
        public void NetworkFailureRaisesConnectionLostThenRestored()
        {
            var client = LoggedIn();
            int lost = 0, restored = 0;
            client.ConnectionLost += (s, e) => Interlocked.Increment(ref lost);
            client.ConnectionRestored += (s, e) => Interlocked.Increment(ref restored);
            _server.Stop();
            // Two calls fail against the stopped server, but ConnectionLost is raised only once,
            // as the final assertion on lost shows.
            Assert.Throws<ConnectionLostException>(() => client.GetStorageInfo());
            Assert.Throws<ConnectionLostException>(() => client.GetStorageInfo());
            // A server that takes the connection and never answers: the request gives up and closes it.
            var silent = new TcpListener(IPAddress.Loopback, _port);
            silent.Start();
            client.RequestTimeout = TimeSpan.FromSeconds(1);
            Assert.Throws<ConnectionLostException>(() => client.GetStorageInfo());
            // The loop ends when Receive returns 0, which happens only once the client has closed
            // the connection. If the connection stays open, the 5-second receive timeout makes
            // Receive throw and the test fails.
            using (var socket = silent.AcceptSocket())
            {
                socket.ReceiveTimeout = 5000;
                var buffer = new byte[4096];
                while (socket.Receive(buffer) > 0)
                {
                }
            }
            silent.Stop();
            StartServer();
            // The first successful call after the restart raises ConnectionRestored. The event may
            // come later, so the test spins up to 5 seconds.
            client.GetStorageInfo();
            SpinWait.SpinUntil(() => restored == 1, TimeSpan.FromSeconds(5));
            Assert.Equal(1, lost);
            Assert.Equal(1, restored);
        }


        [Fact]
        public void SecurityIsSetAndReadBackThenTheWrongPassphraseIsRefused()
        {
            var client = LoggedIn();
            // After security is set to Manual with a passphrase, a different passphrase is refused
            // and the same one is accepted.
            client.SetAccountSecurity(SecurityType.Manual, "correct horse");
            Assert.Equal(SecurityType.Manual, client.GetAccountInfo().SecurityType);
            Assert.Throws<WrongPassphraseException>(() => client.SetPassPhrase("wrong horse"));
            client.SetPassPhrase("correct horse");
        }

        [Fact]
        public void LinksSharesContactsAndTheRecycleBin()
        {
            var client = LoggedIn();
            var rootId = client.GetAccountInfo().RootItemId;
            var a = Upload(client, rootId, "a.txt", Encoding.UTF8.GetBytes("aaa"));
            var b = Upload(client, rootId, "b.txt", Encoding.UTF8.GetBytes("bb"));

            // Fetching the link URL over HTTP returns JSON listing the linked items by name.
            var link = JObject.Parse(new WebClient().DownloadString(client.GetAccessLink(a.Id)));
            Assert.Equal(new[] { "a.txt" }, link["items"].Select(i => (string)i["name"]));
            var share = JObject.Parse(new WebClient().DownloadString(client.ShareByLink(new[] { a.Id, b.Id })));
            Assert.Equal(new[] { "a.txt", "b.txt" }, share["items"].Select(i => (string)i["name"]));
            // An empty id list gives no link (null) rather than an error; an unknown id throws.
            Assert.Null(client.ShareByLink(new long[0]));
            Assert.Throws<ItemNotFoundException>(() => client.GetAccessLink(4242));

            client.ShareByEmail(new EmailShareCreationInfo
            {
                ItemIds = new List<long> { b.Id }, Title = "Files", Body = "Here", IsSecured = true, Password = "pw", Notify = true,
                Recipients = new[] { new ShareRecipient { Email = "bob@example.test", FirstName = "Bob", LastName = "Builder" } }
            });
            // The server records the share with type "Email" along with its secured, notify and
            // password settings; it is not writable.
            var recorded = _server.Store.State.Shares.Single(s => s.Type == "Email");
            Assert.Equal(new[] { b.Id }, recorded.ItemIds);
            Assert.Equal("bob@example.test", recorded.Recipients.Single().Email);
            Assert.True(recorded.IsSecured && recorded.Notify && !recorded.IsWritable);
            Assert.Equal("pw", recorded.Password);

            // The contacts file is rewritten after login and the search sees the new entries.
            // "SMI" matches "Smith", so the search ignores case.
            File.WriteAllText(Path.Combine(_dir, "contacts.json"), new JArray(
                new JObject { ["email"] = "bob@example.test", ["firstName"] = "Bob", ["lastName"] = "Builder" },
                new JObject { ["email"] = "eve@example.test", ["firstName"] = "Eve", ["lastName"] = "Smith" }).ToString());
            Assert.Equal(2, client.SearchContacts("").Count);
            Assert.Equal("Eve", client.SearchContacts("SMI").Single().FirstName);
            client.SendToFriend("carl@example.test", "Try it");
            Assert.Equal("Try it", _server.Store.State.SentToFriends.Single(m => m.Address == "carl@example.test").Body);

            client.DeleteItem(a.Id);
            // Deleting the 3-byte file puts 3 bytes in the recycle bin. Emptying the bin leaves
            // only the other file's 2 bytes as used space.
            Assert.Equal(3, client.GetStorageInfo().RecycleBinSize);
            client.EmptyRecycleBin();
            Assert.Equal(0, client.GetStorageInfo().RecycleBinSize);
            Assert.Equal(2, client.GetStorageInfo().UsedSpace);
        }

        [Fact]
        public void CrmNotificationsAreReadMarkedReadThenNone()
        {
            // Notifications come one at a time in file order. Marking 7 read exposes 9, marking 9
            // read leaves none, and an unknown id 8 throws.
            File.WriteAllText(Path.Combine(_dir, "notifications.json"), new JArray(
                new JObject { ["id"] = 7, ["message"] = "Welcome" }, new JObject { ["id"] = 9, ["message"] = "Offer" }).ToString());
            var client = LoggedIn();
            Assert.Equal("Welcome", client.GetCrmNotification().Message);
            client.MarkCrmNotificationAsRead(7);
            Assert.Equal(9, client.GetCrmNotification().Id);
            client.MarkCrmNotificationAsRead(9);
            Assert.Null(client.GetCrmNotification());
            Assert.Throws<ItemNotFoundException>(() => client.MarkCrmNotificationAsRead(8));
        }

        [Fact]
        public void UpdatesAreFoundAndDownloadedBeforeLoginAndAProxyIsChecked()
        {
            var current = SoftwareInfo.Version;
            // One major version above the running one, so it is the only entry newer than the
            // current version.
            var newer = new Version(current.Major + 1, 0, 0, 0).ToString();
            var installer = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray();
            WriteFile("setup.exe", installer);
            File.WriteAllText(Path.Combine(_dir, "updates.json"), new JArray(
                new JObject { ["code"] = "windows", ["version"] = current.ToString(), ["file"] = "setup.exe" },
                new JObject { ["code"] = "windows", ["version"] = newer, ["file"] = "setup.exe", ["forceUpdate"] = true }).ToString());
            var client = NewClient();
            // Called without logging in; the update check and download work on an anonymous
            // client.
            var update = client.CheckUpdate();
            Assert.Equal(newer, update.Version);
            Assert.True(update.ForceUpdate);
            var target = _fileSystem.GetFile(Path.Combine(_dir, "downloaded.exe"));
            client.DownloadUpdate(update.Version, target);
            Assert.Equal(installer, File.ReadAllBytes(target.Path));

            // With only the current version listed, CheckUpdate returns null.
            File.WriteAllText(Path.Combine(_dir, "updates.json"), new JArray(
                new JObject { ["code"] = "windows", ["version"] = current.ToString(), ["file"] = "setup.exe" }).ToString());
            Assert.Null(client.CheckUpdate());

            // A port taken from a stopped listener has nothing listening on it, so the proxy check
            // against it fails.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.False(client.CheckProxy("127.0.0.1", closedPort, null, null, null));
            Assert.True(client.CheckProxy("127.0.0.1", _port, null, null, null)); // the server answers proxy-form requests too
        }

        [Fact]
        public void AccountCreationConfirmationWebAccessAndUnlinkedDevice()
        {
            var anonymous = NewClient();
            // Registering an address that already has an account throws ServerException with
            // "already exists" in its message.
            var taken = Assert.Throws<ServerException>(() => anonymous.CreateAccount(new AccountCreationInfo { Email = Email, Password = "secret12", AccountType = AccountType.Pro }));
            Assert.Contains("already exists", taken.Message);
            anonymous.CreateAccount(new AccountCreationInfo { Email = "new@example.test", Password = "secret12", FirstName = "New", AccountType = AccountType.Pro });
            // A new, unconfirmed account cannot log in. The exception carries the relative URI
            // used to resend the validation mail, and the server counts one mail sent.
            var notConfirmed = Assert.Throws<AccountNotConfirmedException>(() => anonymous.Login("new@example.test", "secret12", false));
            anonymous.ResendValidationEmail(notConfirmed.ResendValidationRelativeUri);
            Assert.Equal(1, _server.Store.StateOf(_server.Store.FindAccount("new@example.test")).ValidationEmailsSent);

            var client = LoggedIn();
            // The web access page served for this client mentions the account's e-mail.
            Assert.Contains(Email, new WebClient().DownloadString(client.GetWebAccessUrl()));
            int dissociated = 0;
            client.DeviceDissociated += (s, e) => Interlocked.Increment(ref dissociated);
            client.UnlinkDevice();
            // After UnlinkDevice, both this client's calls and a new login throw
            // DeviceDissociatedException. The DeviceDissociated event is raised once, possibly
            // later, so the test spins for it.
            Assert.Throws<DeviceDissociatedException>(() => client.GetStorageInfo());
            Assert.Throws<DeviceDissociatedException>(() => NewClient().Login(Email, Password, false));
            Assert.True(SpinWait.SpinUntil(() => dissociated == 1, TimeSpan.FromSeconds(5)));
        }
    }
}
