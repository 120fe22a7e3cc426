/*
 * Removes the local copy of a synced item inside the sync folder. The item's relative path is
 * joined to the sync folder, any existing file or directory there has its read-only flag cleared,
 * and it is then deleted to the recycle bin. The action reports the item as Deleted in every
 * completing case, including when the entry was already gone. The remaining members describe it as
 * a delete toward the local side that may still run when the quota is exceeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telratro.Core.Business;
using Telratro.Core.FileSystem;
using static Telratro.Core.Services;
using Telratro.Localization;
using Telratro.Utils.Text;
using Path = Pri.LongPath.Path;

namespace Telratro.Business
{
    class DeleteLocalAction : SyncAction
    {
        public DeleteLocalAction(SyncItem item)
            : base(item)
        {
        }

        /// <summary>
        /// Returns Deleted whether or not anything was found. A null entry skips deletion, and
        /// not-found exceptions raised during lookup or deletion are treated as already deleted.
        /// </summary>
        protected override ItemState ExecuteCore(Telratro.Core.IProgress<double?> progress)
        {
            try
            {
                string localPath = Path.Combine(SettingsProvider.Settings.SyncFolder, Item.RelativePath);
                IFileSystemEntry entry = FileSystem.GetExistingFileOrDirectory(localPath);
                if (entry != null)
                {
                    // Clears the read-only bit first because deleting a read-only file on Windows
                    // fails.
                    entry.Attributes &= ~FileAttributes.ReadOnly;
                    entry.Delete(recycle:true);
                }
            }
            catch (FileNotFoundException)
            {
                /* ignore, already deleted */
            }
            catch (DirectoryNotFoundException)
            {
                /* ignore, already deleted */
            }

            // Reached on success, on a missing entry and on the two swallowed not-found
            // exceptions, so the caller sees the same state in each case.
            return ItemState.Deleted;
        }

        public override string Description
        {
            get { return StringTemplate.Format(LocalizedStrings.DeleteLocalDescriptionFormat, Item); }
        }

        public override SyncActionKind Kind
        {
            get { return SyncActionKind.Delete; }
        }

        public override SyncActionDirection Direction
        {
            get { return SyncActionDirection.ToLocal; }
        }

        public override string ToString()
        {
            return StringTemplate.Format("Delete (local) {Item}", this);
        }

        public override IEnumerable<Tuple<string, bool>> AffectedPaths
        {
            get
            {
                // Yields exactly one pair: the item's relative path and whether it is a directory.
                yield return Tuple.Create(Item.RelativePath, Item.IsDirectory);
            }
        }

        public override string GetNotificationMessage(string changeOrigin)
        {
            return StringTemplate.Format(LocalizedStrings.OneItemDeletedNotificationFormat, new {Name = Item.Name, Origin = changeOrigin});
        }

        /// <summary>
        /// Returns true unconditionally.
        /// </summary>
        public override bool AllowedWhenQuotaExceeded
        {
            get
            {
                return true;
            }
        }
    }
}
