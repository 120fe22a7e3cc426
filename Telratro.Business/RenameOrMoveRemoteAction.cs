/*
 * Sends a rename or move made locally to the server. The usual path resolves the server id, sets
 * the new parent id for a move and calls SyncClient. It then aligns the local file time and the
 * stored paths of descendants. A separate branch handles a new name that differs only in Unicode
 * normalization: there nothing is sent, and the local entry is moved back to its old path.
 */
using System.Collections.Generic;
using Telratro.Core;
using Telratro.Localization;
using Telratro.Core.Business;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using static Telratro.Core.Services;
using Telratro.Utils.IO;
using Telratro.Utils.Text;
using LongPath = Pri.LongPath;

namespace Telratro.Business
{
    internal class RenameOrMoveRemoteAction : RenameOrMoveActionBase
    {
        public RenameOrMoveRemoteAction(SyncItem item, string oldRelativePath)
            : base(item, oldRelativePath)
        {
            // True when PathHelper.IsSamePathAs treats the NFC form of the new relative path as
            // the same path as the old one.
            _renamedToNFD = PathHelper.IsSamePathAs(
                PathHelper.ToNFC(item.RelativePath), oldRelativePath);
        }

        protected override ItemState ExecuteCore(IProgress<double? /* percent */> progress)
        {
            // An id of zero is rejected here, so the database lookup further down runs only for
            // negative ids.
            if (Item.Id == 0)
                throw new ItemNotFoundException("Item doesn't have a valid id", null);

            if (_renamedToNFD)
            {
                string syncFolder = SettingsProvider.Settings.SyncFolder;
                string newPath = LongPath.Path.Combine(syncFolder, Item.RelativePath);
                IFileSystemEntry item = FileSystem.GetExistingFileOrDirectory(newPath);
                // If the entry is already gone from disk, the item is reported as Deleted rather
                // than Synchronized.
                if (item == null)
                    return ItemState.Deleted;

                string oldPath = LongPath.Path.Combine(syncFolder, OldRelativePath);
                // Moving the entry back restores the old path on disk, and this branch makes no
                // server call.
                item.MoveTo(oldPath);
            }
            else
            {
                var syncDb = DbFactory.GetSyncDatabase();
                if (Item.Id <= 0)
                {
                    // search db for an existing item with the old path
                    var existingItem = syncDb.Items.GetByPath(OldRelativePath);
                    // If no database row has the old path, the id stays negative and the block
                    // below is skipped, so the action returns Synchronized without contacting the
                    // server.
                    if (existingItem != null)
                        Item.Id = existingItem.Id;
                }

                if (Item.Id > 0)
                {
                    if (IsMove)
                    {
                        string parent = LongPath.Path.GetDirectoryName(Item.RelativePath);
                        SyncItem parentItem = syncDb.Items.GetByPath(parent);
                        // The move can be sent only when the new parent folder is already in the
                        // database, since its id becomes ParentId; otherwise the action fails and
                        // nothing is rewritten.
                        if (parentItem != null)
                        {
                            Item.ParentId = parentItem.Id;
                            SyncClient.MoveItem(Item);
                        }
                        else
                        {
                            throw new ItemNotFoundException("The new parent folder isn't in the database", null);
                        }
                    }
                    else
                    {
                        SyncClient.RenameItem(Item);
                    }

                    string fullPath = LongPath.Path.Combine(SettingsProvider.Settings.SyncFolder, Item.RelativePath);
                    // After the server call, the local file's modification time is set to the
                    // item's when the two differ; directories are left unchanged.
                    if (FileSystem.GetExistingFileOrDirectory(fullPath) is IFileItem item)
                    {
                        if (item.ModificationDateUtc != Item.ModificationDateUtc)
                            item.ModificationDateUtc = Item.ModificationDateUtc;
                    }

                    if (Item.IsDirectory)
                    {
                        // update relative paths for the existing db entries
                        syncDb.Items.AdjustRelativePathForDescendants(Item, OldRelativePath);
                    }
                }
            }

            return ItemState.Synchronized;
        }

        public override string Description
        {
            get
            {
                string format = IsMove ? LocalizedStrings.MoveLocalDescriptionFormat : LocalizedStrings.RenameLocalDescriptionFormat;
                return StringTemplate.Format(format, new { OldRelativePath = OldRelativePath, NewRelativePath = Item.RelativePath });
            }
        }

        public override SyncActionDirection Direction => SyncActionDirection.ToRemote;

        public override IEnumerable<System.Tuple<string, bool>> AffectedPaths
        {
            get
            {
                yield return System.Tuple.Create(Item.RelativePath, Item.IsDirectory);

                // The old path is reported only in the normalization case, the one branch that
                // changes the disk at the old location.
                if (_renamedToNFD)
                    yield return System.Tuple.Create(OldRelativePath, Item.IsDirectory);
            }
        }

        public override string ToString()
        {
            if (IsMove)
                return StringTemplate.Format("Move (remote) {OldRelativePath} to {Item}", this);
            return StringTemplate.Format("Rename (remote) {OldRelativePath} to {Item}", this);
        }

        private readonly bool _renamedToNFD;
    }
}
