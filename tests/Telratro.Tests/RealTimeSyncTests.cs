/*
 * Each test gets a fresh harness whose server options cap the space at 1000 and mp4 files at 10
 * bytes, and the constructor logs pc1 in with seed.txt already synced. The tests then change files
 * on disk or through a second device and wait for idle before comparing local paths with server
 * paths, the operation history, unsynced items and status messages. Suspend, resume, a forced full
 * sync, the recycle bin and the quota are driven through the sync service.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Jobs 8 and 9 through the program's joining, logged in with sync resumed: the file watcher and
    /// the server's change feed, conflicts, the ignore rules, history, suspend/resume and storage.
    /// </summary>
    public class RealTimeSyncTests : IDisposable
    {
        /// <summary>
        /// The limits are chosen for the tests below: "more than ten bytes" is 19 bytes against the
        /// mp4 cap of 10, and 1200 characters exceed the space of 1000.
        /// </summary>
        private readonly AppHarness _app = new AppHarness(new JObject
        {
            ["maxSpace"] = 1000,
            ["fileSizeLimits"] = new JArray(new JObject { ["typeName"] = "Video", ["maxFileSize"] = 10, ["extensions"] = new JArray("mp4") })
        });

        /// <summary>
        /// xUnit runs this constructor for every test, so each one starts logged in with seed.txt
        /// on the server.
        /// </summary>
        public RealTimeSyncTests()
        {
            _app.Start("pc1");
            _app.Write("seed.txt", "seed");
            _app.LoginAndSync();
        }

        public void Dispose()
        {
            _app.Dispose();
        }

        [Fact]
        public void LocalChangesReachTheServer()
        {
            _app.Write("new.txt", "new");
            Directory.CreateDirectory(Path.Combine(_app.SyncFolder, "folder"));
            _app.WaitUntilIdle();
            _app.Write("seed.txt", "seed, modified");
            _app.Move("new.txt", "renamed.txt");
            _app.WaitUntilIdle();
            _app.Move("renamed.txt", "folder/renamed.txt");
            _app.WaitUntilIdle();
            _app.Move("folder", "folder2");
            _app.WaitUntilIdle();
            File.Delete(Path.Combine(_app.SyncFolder, "seed.txt"));
            _app.WaitUntilIdle();

            // Local and server paths must match as whole ordered sequences, not just in
            // membership.
            Assert.Equal(_app.LocalPaths(), _app.ServerPaths());
            Assert.Contains("folder2/renamed.txt", _app.ServerPaths());
            Assert.DoesNotContain("seed.txt", _app.ServerPaths());
            var history = _app.SyncService.SearchOperationHistory(null, null).ToList();
            // Deleting seed.txt on disk must be recorded as a deletion sent to the server, and the
            // rename must keep the old name.
            Assert.Contains(history, h => h.Name == "seed.txt" && h.ActionKind == SyncActionKind.Delete && h.Direction == SyncActionDirection.ToRemote);
            Assert.Contains(history, h => h.Name == "renamed.txt" && h.OldName == "new.txt" && h.ActionKind == SyncActionKind.Rename);
            // The count with a null filter must equal the number of entries the unfiltered search
            // returns.
            Assert.Equal(history.Count, _app.SyncService.CountOperationHistory(null));
        }

        [Fact]
        public void ServerChangesReachTheDisk()
        {
            // The second device changes the server directly, so the local app only learns of it
            // through the change feed.
            var other = _app.OtherDevice();
            long root = _app.SyncService.AccountInfo.RootItemId;
            var folder = new SyncItem { ParentId = root, Name = "shared", ModificationDateUtc = DateTime.UtcNow };
            other.CreateFolder(folder);
            var file = _app.Upload(other, folder.Id, "remote.txt", "from the other device");
            _app.WaitUntilIdle();
            Assert.Equal("from the other device", File.ReadAllText(Path.Combine(_app.SyncFolder, "shared", "remote.txt")));

            // A rename that comes without hashes and with a newer date is no reason to download.
            lock (_app.Server.Store.Sync)
            {
                var stored = _app.Server.Store.State.Items.Single(i => i.Id == file.Id);
                // Both hashes are cleared and the date is moved forward by one minute.
                stored.Md5 = stored.Sha1 = null;
                stored.ModificationDate = stored.ModificationDate.AddMinutes(1);
            }
            // The recorded operations are emptied so that only those caused by the rename and
            // delete are checked below.
            while (_app.Operations.TryDequeue(out _))
            {
            }
            file.Name = "renamed.txt";
            other.RenameItem(file);
            var seed = other.GetItems(root).Single(i => i.Name == "seed.txt");
            other.DeleteItem(seed.Id);
            _app.WaitUntilIdle();

            // seed.txt is gone locally, the renamed file sits in the shared folder, and
            // desktop.ini stays.
            Assert.Equal(new[] { "desktop.ini", "shared", "shared/renamed.txt" }, _app.LocalPaths());
            // No Transfer operation may appear after the rename.
            Assert.DoesNotContain(_app.Operations, h => h.ActionKind == SyncActionKind.Transfer);
            Assert.Equal(_app.ServerPaths(), _app.LocalPaths());
        }

        [Fact]
        public void BothSidesChangedKeepsBothCopies()
        {
            // Sync is suspended so that both sides change seed.txt before the client reacts.
            _app.SyncService.SuspendSync();
            var other = _app.OtherDevice();
            long root = _app.SyncService.AccountInfo.RootItemId;
            _app.Upload(other, root, "seed.txt", "changed on the server");
            _app.Write("seed.txt", "changed here");
            _app.SyncService.ResumeSync();
            _app.WaitUntilIdle();

            // Both versions must survive as two files whose names start with "seed", one holding
            // each text.
            var copies = _app.LocalPaths().Where(p => p.StartsWith("seed")).ToList();
            Assert.Equal(2, copies.Count);
            Assert.Equal(new[] { "changed here", "changed on the server" }, copies.Select(p => File.ReadAllText(Path.Combine(_app.SyncFolder, p))).OrderBy(t => t));
            Assert.Equal(_app.ServerPaths(), _app.LocalPaths());
        }

        [Fact]
        public void IgnoredFilesAreNotUploadedAndShowUpAsUnsyncedItems()
        {
            // A dot file is skipped without being listed as unsynced, unlike the too-large and
            // badly named files.
            _app.Write(".hidden", "dot file");
            _app.Write("big.mp4", "more than ten bytes");
            _app.Write("what?.txt", "invalid name");
            _app.WaitUntilIdle();

            Assert.Equal(new[] { "desktop.ini", "seed.txt" }, _app.ServerPaths());
            var unsynced = _app.SyncService.GetUnsyncedItems().ToList();
            Assert.Contains(unsynced, u => u.RelativePath == "big.mp4" && u.Cause == UnsyncedCause.FileTooLarge);
            Assert.Contains(unsynced, u => u.RelativePath == "what?.txt" && u.Cause == UnsyncedCause.PathInvalidChars);
            Assert.DoesNotContain(unsynced, u => u.RelativePath == ".hidden");
            // Exactly the two unsynced items must be announced as new, compared after sorting.
            Assert.Equal(new[] { "big.mp4", "what?.txt" }, _app.Messages.OfType<UnsyncedItemEventArgs>().Where(m => m.IsNew).Select(m => m.Item.RelativePath).OrderBy(p => p));
            Assert.True(_app.SyncService.HasUnreadNotifications);
            _app.SyncService.MarkNotificationsAsRead();
            Assert.False(_app.SyncService.HasUnreadNotifications);
        }

        [Fact]
        public void NothingMovesWhileSuspendedAndAFullSyncCatchesUpAfterwards()
        {
            _app.SyncService.SuspendSync();
            Assert.True(_app.SyncService.CanResumeSync);
            _app.Write("while-suspended.txt", "later");
            // The three-second pause gives a running sync time to upload, so the absence on the
            // server is meaningful.
            Thread.Sleep(3000);
            Assert.DoesNotContain("while-suspended.txt", _app.ServerPaths());
            // The most recent status message must be Suspended.
            Assert.Equal(SyncStatus.Suspended, _app.Messages.OfType<SyncStatus>().Last());

            // The full sync is forced before resuming, and it must go through the Analyzing and
            // Synchronizing statuses.
            _app.SyncService.ForceFullNextSync();
            _app.SyncService.ResumeSync();
            _app.WaitUntilIdle();
            Assert.Contains("while-suspended.txt", _app.ServerPaths());
            Assert.Contains(SyncStatus.Analyzing, _app.Messages.OfType<SyncStatus>());
            Assert.Contains(SyncStatus.Synchronizing, _app.Messages.OfType<SyncStatus>());
        }

        [Fact]
        public void StorageIsRefreshedTheQuotaHoldsAndTheRecycleBinEmpties()
        {
            File.Delete(Path.Combine(_app.SyncFolder, "seed.txt"));
            _app.WaitUntilIdle();
            // A local delete moves the server item into its bin instead of removing it.
            Assert.Contains(_app.Server.Store.State.Items, i => i.Name == "seed.txt" && i.InBin);
            _app.SyncService.EmptyRecycleBin();
            Assert.DoesNotContain(_app.Server.Store.State.Items, i => i.Name == "seed.txt");
            Assert.Equal(0, _app.SyncService.GetStorageInfo().RecycleBinSize);
            // Emptying the bin must also be announced through a storage message showing an empty
            // bin.
            Assert.Contains(_app.Messages.OfType<StorageChangedEventArgs>(), m => m.Storage.RecycleBinSize == 0);

            // 1200 bytes exceed the 1000 of space, so the upload must be refused and listed as
            // NotEnoughSpace.
            _app.Write("large.bin", new string('x', 1200));
            _app.WaitUntilIdle();
            Assert.DoesNotContain("large.bin", _app.ServerPaths());
            Assert.Contains(_app.SyncService.GetUnsyncedItems(), u => u.RelativePath == "large.bin" && u.Cause == UnsyncedCause.NotEnoughSpace);
        }
    }
}
