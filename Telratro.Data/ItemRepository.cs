/*
 * Stores sync items in a SQL Server Compact table, running each SQL text from Queries through the
 * base class helpers with either the item or an anonymous object as parameters. Reads map rows to
 * SyncItem. Insert and update add extra UPDATE statements to the same batch. Deleting a folder
 * recurses through GetChildren, so the folder's contents go before the folder. Clear and
 * UpdateHashes run in explicit transactions. Every other write goes through Execute, which wraps
 * its one statement in a transaction of its own.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Utils;
using Telratro.Utils.IO;

namespace Telratro.Data
{
    public class ItemRepository : RepositoryBase<SyncItem>, IItemRepository
    {
        // The row gets the server's id and the columns the insert and update statements leave out.
        private const string SetInsertedColumns = "UPDATE SyncItem SET Id = @Id, ParentId = @ParentId, Name = @Name, MimeType = @MimeType WHERE Id = SCOPE_IDENTITY();";
        private const string SetUpdatedColumns = "UPDATE SyncItem SET ParentId = @ParentId, Name = @Name, MimeType = @MimeType WHERE Id = @Id;";

        public ItemRepository(SqlCeConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Each enumeration runs the full-table query again. GetChildren relies on this for the
        /// root folder.
        /// </summary>
        public IEnumerator<SyncItem> GetEnumerator()
        {
            return Query(Queries.ItemRepository_All).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public SyncItem GetById(long id)
        {
            // SingleOrDefault gives null when no row matches and throws if more than one row has
            // this id.
            return Query(Queries.ItemRepository_GetById, new {Id = id}).SingleOrDefault();
        }

        public SyncItem GetByPath(string relativePath)
        {
            // A path matching two rows throws here, and so does Exists, which calls this.
            return Query(Queries.ItemRepository_GetByPath, new {RelativePath = relativePath}).SingleOrDefault();
        }

        public IEnumerable<SyncItem> FindByMimeType(string mimeType)
        {
            return Query(Queries.ItemRepository_FindByMimeType, new {MimeType = mimeType});
        }

        public IEnumerable<SyncItem> GetChildren(SyncItem parent)
        {
            // The query gives every path under the folder, and none under the root's empty path;
            // the scans walk the tree themselves, so only the direct children are kept.
            var descendants = string.IsNullOrEmpty(parent.RelativePath) ? this : Query(Queries.ItemRepository_GetChildren, parent);
            // Filtering happens in memory after the query returns. Only rows whose ParentId equals
            // the parent's Id are kept.
            return descendants.Where(item => item.ParentId == parent.Id);
        }

        public IEnumerable<SyncItem> GetDirectoriesWithErrors()
        {
            return Query(Queries.ItemRepository_GetDirectoriesWithErrors);
        }

        public void Add(SyncItem item)
        {
            // The insert and the column update run as one batch with the same item as parameters,
            // so both statements get the same property values.
            Execute(Queries.ItemRepository_Insert + SetInsertedColumns, item);
        }

        public void Delete(SyncItem item)
        {
            // Descendants are deleted before the item itself, each folder's children in turn.
            if (item.IsDirectory)
            {
                // ToList reads every child before any delete runs. For folder A holding file b and
                // folder C with file d, deleting C first removes d, and A's own row goes last.
                foreach (var child in GetChildren(item).ToList())
                    Delete(child);
            }

            Execute(Queries.ItemRepository_Delete, item);
        }

        public void Delete(long id)
        {
            // Deletes only the row with this id. Unlike the item overload, this does not remove
            // descendants.
            Execute(Queries.ItemRepository_Delete, new {Id = id});
        }

        public void Update(SyncItem item)
        {
            Execute(Queries.ItemRepository_Update + SetUpdatedColumns, item);
        }

        public void AddOrUpdate(SyncItem item)
        {
            // Execute returns the number of affected rows. Zero means no row has the item's Id, so
            // Add runs as a second, separate statement.
            if (Execute(Queries.ItemRepository_Update + SetUpdatedColumns, item) == 0)
                Add(item);
        }

        public void AdjustRelativePathForDescendants(SyncItem item, string oldRelativePath)
        {
            // Both paths are passed with a final separator. item.RelativePath must already hold
            // the new path when this is called.
            var oldRelativePathWithSeparator = PathHelper.EnsureFinalSeparator(oldRelativePath);
            var newRelativePathWithSeparator = PathHelper.EnsureFinalSeparator(item.RelativePath);

            Execute(Queries.ItemRepository_AdjustRelativePath,
                    new {oldRelativePathWithSeparator, newRelativePathWithSeparator});
        }

        public void Clear()
        {
            // No foreign key refers to SyncItem, so there are no references to remove before
            // clearing (ItemRepository_RemoveReferencesBeforeClear would need an @Id).
            using (var t = BeginTransaction())
            {
                // The transaction is passed in, so Execute does not open and commit one of its
                // own.
                Execute(Queries.ItemRepository_Clear, null, t);

                t.Commit(CommitMode.Immediate);
            }
        }

        public bool Exists(string relativePath)
        {
            // This runs the full path query and keeps only whether a row came back.
            return GetByPath(relativePath) != null;
        }

        public void UpdateState(long id, ItemState state)
        {
            Execute(Queries.ItemRepository_UpdateState, new {Id = id, State = state});
        }

        public FileStatistics GetFileStatistics()
        {
            // Single throws unless the statistics query returns exactly one row.
            return Query<FileStatistics>(Queries.ItemRepository_GetFileStatistics).Single();
        }

        public void UpdateHashes(IEnumerable<SyncItem> items)
        {
            int count = 0;

            // The variable is replaced after each batch, so the finally block disposes whichever
            // transaction is current.
            SqlCeTransaction transaction = BeginTransaction();
            try
            {
                foreach (var item in items)
                {
                    Execute(Queries.ItemRepository_UpdateHashes, item, transaction);

                    count++;
                    // With 2500 items this commits after 1000 and 2000, and the final commit
                    // covers the last 500. If an update throws, earlier batches stay committed and
                    // the current one is disposed without a commit.
                    if (count%1000 == 0)
                    {
                        // Dapper doesn't support transaction batching for us, so do it ourself
                        transaction.Commit(CommitMode.Immediate);
                        transaction.Dispose();

                        transaction = BeginTransaction();
                    }
                }
                // With no items this commits an empty transaction.
                transaction.Commit(CommitMode.Immediate);
            }
            finally
            {
                transaction.DisposeIfNotNull();
            }
        }
    }
}
