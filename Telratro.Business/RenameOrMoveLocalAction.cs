/*
 * Applies a rename or move on the local disk. ExecuteCore moves the entry under the sync folder
 * from the old relative path to the item's current one, keeps a file's modification time equal to
 * the item's, and for folders rewrites the stored paths of descendants. The description, affected
 * paths and notification text report the change with the old and new paths, and IsMove chooses
 * between move and rename wording.
 */
using System.Collections.Generic;
using Telratro.Core;
using Telratro.Localization;
using Telratro.Core.Business;
using Telratro.Core.FileSystem;
using static Telratro.Core.Services;
using Telratro.Utils;
using Telratro.Utils.IO;
using Telratro.Utils.Text;
using LongPath = Pri.LongPath;

namespace Telratro.Business
{
    internal class RenameOrMoveLocalAction : RenameOrMoveActionBase
    {
        public RenameOrMoveLocalAction(SyncItem item, string oldRelativePath)
            : base(item, oldRelativePath)
        {
        }

        protected override ItemState ExecuteCore(IProgress<double? /* percent */> progress)
        {
            string syncFolder = SettingsProvider.Settings.SyncFolder;
            string newPath = LongPath.Path.Combine(syncFolder, Item.RelativePath);
            string oldPath = LongPath.Path.Combine(syncFolder, OldRelativePath);
            IFileSystemEntry item = FileSystem.GetExistingFileOrDirectory(oldPath);
            // When nothing exists at the old path, no move is made, yet the action still returns
            // Synchronized and still adjusts the descendant paths of a folder.
            if (item is object)
            {
                string newParent = LongPath.Path.GetDirectoryName(newPath);
                // The new parent folder is created first so that a move into a folder that does
                // not exist yet can succeed; a path with no directory part skips this step.
                if (!newParent.IsNullOrEmpty())
                    FileSystem.GetDirectory(newParent).Create();

                item.MoveTo(newPath);
                // Only files get their timestamp set; the type test is false for directories and
                // for an entry that is missing after the move.
                if (FileSystem.GetExistingFileOrDirectory(newPath) is IFileItem newItem)
                {
                    if (newItem.ModificationDateUtc != Item.ModificationDateUtc)
                        newItem.ModificationDateUtc = Item.ModificationDateUtc;
                }
            }

            if (Item.IsDirectory)
            {
                // update relative paths for the existing db entries
                DbFactory.GetSyncDatabase().Items.AdjustRelativePathForDescendants(Item, OldRelativePath);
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

        public override SyncActionDirection Direction => SyncActionDirection.ToLocal;

        public override string ToString()
        {
            if (IsMove)
                return StringTemplate.Format("Move (local) {OldRelativePath} to {Item}", this);
            return StringTemplate.Format("Rename (local) {OldRelativePath} to {Item}", this);
        }

        public override IEnumerable<System.Tuple<string, bool>> AffectedPaths
        {
            get
            {
                // Both the new and the old path are reported, each flagged with the item's
                // directory state, because the disk changes at both places.
                yield return System.Tuple.Create(Item.RelativePath, Item.IsDirectory);
                yield return System.Tuple.Create(OldRelativePath, Item.IsDirectory);
            }
        }

        public override string GetNotificationMessage(string changeOrigin)
        {
            if (IsMove)
            {
                return StringTemplate.Format(
                    LocalizedStrings.OneItemMovedNotificationFormat,
                    new
                    {
                        Name = Item.Name,
                        ChangeOrigin = changeOrigin,
                    });
            }

            // The rename text gives the old and new file names, while the move text above gives
            // only the new name.
            string oldName = UncheckedPath.GetFileName(OldRelativePath);
            return StringTemplate.Format(
                    LocalizedStrings.OneItemRenamedNotificationFormat,
                    new
                    {
                        OldName = oldName,
                        NewName = Item.Name,
                        ChangeOrigin = changeOrigin,
                    });
        }
    }
}
