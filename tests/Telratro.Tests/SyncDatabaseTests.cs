/*
 * Tests the per-account sync database against a real database file. The constructor points
 * XDG_CONFIG_HOME at a fresh temporary folder, which moves SoftwareInfo.AppDataPath there, and
 * opens a DatabaseFactory for one email. Each test then works through the repositories returned by
 * GetSyncDatabase. Reopen swaps in a new factory on the same file to check what persists. Dispose
 * closes connections, restores the variable and deletes the folder, in that order.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Data;
using Xunit;

namespace Telratro.Tests
{
    /// <summary>
    /// Runs alone: XDG_CONFIG_HOME is process-wide, and DPAPI keeps its keys under it too.
    /// </summary>
    [CollectionDefinition("AppData", DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    /// <summary>
    /// The account's database as DatabaseFactory opens it, on the SQL Server Compact stand-in. The
    /// application data folder (SoftwareInfo.AppDataPath) is pointed at a temporary folder.
    /// </summary>
    [Collection("AppData")]
    public class SyncDatabaseTests : IDisposable
    {
        /// <summary>
        /// A GUID without hyphens gives each test instance its own folder, so runs never share a
        /// database file.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "telratro-db-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Mixed case on purpose: the database file is named from this email plus ".sdf", which the
        /// raw SQL check and the corrupt-file test rebuild by hand.
        /// </summary>
        private readonly string _email = "User.Name@example.com";
        /// <summary>
        /// Saved so Dispose can restore the process-wide value; it may be null, and setting null
        /// removes the variable again.
        /// </summary>
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// Not readonly because Reopen replaces it, so Dispose always closes the latest factory.
        /// </summary>
        private DatabaseFactory _factory;

        public SyncDatabaseTests()
        {
            // Must come before AppDataPath is read on the next line, or the folder would be
            // created under the real configuration home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            Directory.CreateDirectory(SoftwareInfo.AppDataPath);
            _factory = Open();
        }

        public void Dispose()
        {
            // Closing first releases the database file, so the recursive delete of the folder is
            // not blocked by an open handle.
            _factory.CloseAllConnections();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            Directory.Delete(_home, true);
        }

        private DatabaseFactory Open()
        {
            // Email must be set before CreateOrUpgradeDatabase, since it names the file; false
            // keeps existing data, while true resets the account, as the state test shows.
            var factory = new DatabaseFactory { Email = _email };
            factory.CreateOrUpgradeDatabase(false);
            return factory;
        }

        private ISyncDatabase Reopen()
        {
            // The old factory's connections are closed before a new factory opens the same file.
            _factory.CloseAllConnections();
            _factory = Open();
            return _factory.GetSyncDatabase();
        }

        /// <summary>
        /// Name is the last path segment, so "Été/sub/b.txt" gives "b.txt"; every item is
        /// Synchronized with one fixed modification date.
        /// </summary>
        private static SyncItem Item(long id, long? parentId, string path, bool isDirectory, long size = 0)
        {
            return new SyncItem { Id = id, ParentId = parentId, Name = Path.GetFileName(path), RelativePath = path, IsDirectory = isDirectory, Size = size, State = ItemState.Synchronized, ModificationDateUtc = new DateTime(2024, 5, 6, 7, 8, 9) };
        }

        [Fact]
        public void ItemsAreFoundUpdatedAndMovedWithTheirFolder()
        {
            var items = _factory.GetSyncDatabase().Items;
            // With no rows, TotalSize is null rather than zero.
            Assert.Null(items.GetFileStatistics().TotalSize);
            items.Add(Item(100, null, "Été", true));
            var file = Item(101, 100, "Été/a.txt", false, 10);
            file.MD5 = new byte[] { 0xAB, 0x01 };
            file.MimeType = "text/plain";
            items.Add(file);
            items.Add(Item(102, 100, "Été/sub", true));
            items.Add(Item(103, 102, "Été/sub/b.txt", false, 5));
            // Shares the text prefix "Été" with the folder but is not inside it, which the rename
            // below relies on.
            items.Add(Item(104, null, "Étéx.txt", false, 1));

            // The server's id finds the item; the path is found in any letter case.
            var found = items.GetById(101);
            Assert.Equal("Été/a.txt", found.RelativePath);
            Assert.Equal(new byte[] { 0xAB, 0x01 }, found.MD5);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), found.ModificationDateUtc);
            Assert.Equal(101, items.GetByPath("éTÉ/A.TXT").Id);
            Assert.Equal(100, items.GetByPath("été/a.txt").ParentId);
            // Children are sorted here because their order from the database is not relied on.
            Assert.Equal(new long[] { 101, 102 }, items.GetChildren(items.GetById(100)).Select(i => i.Id).OrderBy(i => i));
            Assert.Equal(101, items.FindByMimeType("text/plain").Single().Id);

            items.UpdateState(102, ItemState.Error);
            Assert.Equal(102, items.GetDirectoriesWithErrors().Single().Id);

            var statistics = items.GetFileStatistics();
            // Only files count: 10 + 5 + 1 = 16 bytes over three files; the two folders are
            // excluded from FileCount.
            Assert.Equal(16, statistics.TotalSize);
            Assert.Equal(3, statistics.FileCount);

            // The folder is renamed: its descendants follow, the sibling with the same prefix stays.
            var folder = items.GetById(100);
            folder.RelativePath = folder.Name = "Renamed";
            items.Update(folder);
            // Called after Update with the old path; descendants get the prefix replaced, so
            // "Été/sub/b.txt" becomes "Renamed/sub/b.txt", while "Étéx.txt" keeps its path.
            // Ordinal sorting puts "É" after all ASCII letters.
            items.AdjustRelativePathForDescendants(folder, "Été");
            Assert.Equal(new[] { "Renamed", "Renamed/a.txt", "Renamed/sub", "Renamed/sub/b.txt", "Étéx.txt" }, items.Select(i => i.RelativePath).OrderBy(p => p, StringComparer.Ordinal));

            // Deleting the folder removes its descendants too, leaving only the unrelated file
            // 104.
            items.Delete(folder);
            Assert.Equal(104, items.Single().Id);

            // The hash is stored as hex text.
            using (var connection = new SqlCeConnection(new SqlCeConnectionStringBuilder { DataSource = Path.Combine(SoftwareInfo.AppDataPath, _email + ".sdf") }.ConnectionString))
            {
                // Written through the repository, then read through a separate raw connection to
                // the same file; bytes 0x0F, 0xF0 are stored as lowercase "0ff0".
                items.UpdateHashes(new[] { new SyncItem { Id = 104, SHA1 = new byte[] { 0x0F, 0xF0 } } });
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "SELECT SHA1 FROM SyncItem WHERE Id = 104";
                Assert.Equal("0ff0", command.ExecuteScalar());
            }
        }

        [Fact]
        public void HistoryIsCountedAndSearchedPageByPage()
        {
            var history = _factory.GetSyncDatabase().OperationHistory;
            // Even i goes to Docs (0, 2, 4) and odd i to Photos (1, 3); dates run one day apart,
            // and only entry 0 is new.
            for (int i = 0; i < 5; i++)
            {
                history.Add(new HistoryEntry { Name = "file" + i + ".txt", DirectoryName = i % 2 == 0 ? "Docs" : "Photos", ActionKind = SyncActionKind.Transfer, Direction = SyncActionDirection.ToRemote, IsNew = i == 0, DateUtc = new DateTime(2024, 1, 1).AddDays(i) });
            }
            // Recorded last but dated a year earlier than the others, so date order and insertion
            // order differ for it.
            history.Add(new HistoryEntry { Name = "new.txt", DirectoryName = "Docs", OldName = "old.txt", OldDirectoryName = "Docs", ActionKind = SyncActionKind.Rename, DateUtc = new DateTime(2023, 1, 1) });

            Assert.Equal(6, history.Count(null));
            // The filter matches case-insensitively and by substring: "PHOTO" finds the two Photos
            // entries.
            Assert.Equal(2, history.Count("PHOTO"));
            Assert.Equal(6, history.Count());

            // The grid's sort columns, with paging: rows 2 and 3 of the Docs entries by date.
            var page = history.Search("docs", "DateUtc desc", 1, 2).ToList();
            Assert.Equal(new[] { "file2.txt", "file0.txt" }, page.Select(e => e.Name));
            Assert.True(page[1].IsNew);
            Assert.Equal(SyncActionDirection.ToRemote, page[1].Direction);

            // The rename is the only entry of its kind and sorts first under ActionKind
            // descending, ahead of every transfer.
            var renamed = history.Search(null, "ActionKind desc, IsNew desc", 0, 1).Single();
            Assert.Equal("old.txt", renamed.OldName);
            Assert.Equal(SyncActionKind.Rename, renamed.ActionKind);
            // A sort that is not a column list falls back to the last recorded first.
            Assert.Equal("new.txt", history.Search(null, "Name; drop table x").First().Name);
        }

        [Fact]
        public void UnsyncedItemsAreRecordedReplacedAndMarkedRead()
        {
            var unsynced = _factory.GetSyncDatabase().UnsyncedItems;
            unsynced.Add(new UnsyncedItem { RelativePath = "big.iso", ActionKind = SyncActionKind.Transfer, Direction = SyncActionDirection.ToRemote, Cause = UnsyncedCause.FileTooLarge, DateUtc = DateTime.UtcNow });
            unsynced.Add(new UnsyncedItem { RelativePath = "dir/x.txt", IsError = true, ErrorText = "denied", Cause = UnsyncedCause.UnrecoverableError, DateUtc = DateTime.UtcNow });
            // Both count as unread because IsRead was left false.
            Assert.Equal(2, unsynced.UnreadCount);

            var stored = unsynced.GetByPath("DIR/X.TXT");
            Assert.Equal("denied", stored.ErrorText);
            // Equality holds against an item without the stored Id and DateUtc, so those fields do
            // not take part in Equals.
            Assert.True(stored.Equals(new UnsyncedItem { RelativePath = "dir/x.txt", IsError = true, ErrorText = "denied", Cause = UnsyncedCause.UnrecoverableError }));

            // The update replaces the entry of the path with the new item, which has no id.
            unsynced.Update(new UnsyncedItem { RelativePath = "dir/x.txt", Cause = UnsyncedCause.QuotaExceeded, IsRead = true, DateUtc = DateTime.UtcNow });
            // Path lookup ignores case, as with the earlier "DIR/X.TXT".
            Assert.Equal(UnsyncedCause.QuotaExceeded, unsynced.GetByPath("dir/x.txt").Cause);
            Assert.Equal(2, unsynced.Count());
            // The replacement was marked read, so only big.iso stays unread while the count of
            // entries stays 2.
            Assert.Equal(1, unsynced.UnreadCount);

            unsynced.MarkAllAsRead();
            Assert.Equal(0, unsynced.UnreadCount);
            // Removal goes by relative path, not by id.
            unsynced.Delete("big.iso");
            Assert.Equal("dir/x.txt", unsynced.Single().RelativePath);
        }

        [Fact]
        public void ServerDirectoryChangesAreCountedByTheirId()
        {
            var changes = _factory.GetSyncDatabase().ServerDirectoryChanges;
            changes.TryAddAll(new[]
            {
                new ServerDirectoryChange { Id = 40, ItemId = 7, Path = "a" },
                new ServerDirectoryChange { Id = 41, ItemId = 8, Path = "b", Recurse = true },
                // A change of a path already recorded is skipped.
                new ServerDirectoryChange { Id = 42, ItemId = 8, Path = "B" }
            }, false);
            changes.IncrementActionCount(40);
            changes.IncrementActionCount(40);
            changes.IncrementActionCount(41);
            changes.DecrementActionCount(40);
            // Change 40 was raised twice and lowered once, leaving 1; change 41 was raised once.
            // The skipped third change left no entry of its own.
            Assert.Equal(new[] { "a:40:7:1", "b:41:8:1" }, changes.Select(c => c.Path + ":" + c.Id + ":" + c.ItemId + ":" + c.ActionCount).OrderBy(s => s));
            Assert.True(changes.Single(c => c.Id == 41).Recurse);

            // The last pending action of a change removes it.
            changes.DecrementActionCount(40);
            // Change 40 dropped to zero pending actions and was removed; 41 still has one.
            Assert.Equal(41, changes.Single().Id);
            changes.Clear();
            Assert.Empty(changes);
        }

        [Fact]
        public void StateIsKeptWhenTheSameEmailReopensTheDatabase()
        {
            var db = _factory.GetSyncDatabase();
            // A fresh database has no sync info yet, so the id is null.
            Assert.Null(db.SyncInfo.GetInfo().LastSeenChangeId);
            db.SyncInfo.SetInfo(new SyncInfo { LastSeenChangeId = 1234, LastFullSyncDateUtc = new DateTime(2024, 2, 3, 4, 5, 6) });
            db.Notifications.Set("Welcome");
            // Setting the same notification twice is accepted; it reads back as set below.
            db.Notifications.Set("Welcome");
            db.CrmNotifications.Add(new CrmNotification { Id = 5, Message = "Hello" });
            db.Items.Add(Item(1, null, "kept.txt", false));

            db = Reopen();
            var info = db.SyncInfo.GetInfo();
            Assert.Equal(1234, info.LastSeenChangeId);
            Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6), info.LastFullSyncDateUtc);
            // Notification names are matched case-insensitively; an unknown name reads as false.
            Assert.True(db.Notifications.Get("WELCOME"));
            Assert.False(db.Notifications.Get("Other"));
            Assert.Equal("Hello", db.CrmNotifications.GetById(5).Message);
            Assert.Null(db.CrmNotifications.GetById(6));
            Assert.Equal("kept.txt", db.Items.Single().RelativePath);

            db.Notifications.Clear();
            Assert.False(db.Notifications.Get("Welcome"));
            // A reset clears the account's state.
            _factory.CreateOrUpgradeDatabase(true);
            // The factory stays the same, so the repositories are fetched again after the reset.
            db = _factory.GetSyncDatabase();
            Assert.Empty(db.Items);
            Assert.Null(db.SyncInfo.GetInfo().LastSeenChangeId);
            Assert.Null(db.CrmNotifications.GetById(5));
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsRecreated()
        {
            _factory.GetSyncDatabase().Items.Add(Item(1, null, "lost.txt", false));
            _factory.CloseAllConnections();
            // Connections are closed before the file is overwritten with plain text, so the open
            // in Reopen meets an invalid file.
            File.WriteAllText(Path.Combine(SoftwareInfo.AppDataPath, _email + ".sdf"), "not a database, just some text that is long enough to fill a header");

            var db = Reopen();
            // The text file was replaced by an empty database, so lost.txt is gone and new rows
            // can be added.
            Assert.Empty(db.Items);
            db.Items.Add(Item(2, null, "new.txt", false));
            Assert.Equal(2, db.Items.GetByPath("NEW.TXT").Id);
        }
    }
}
