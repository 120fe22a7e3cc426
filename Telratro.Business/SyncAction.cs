/*
 * Base for one sync operation on a single SyncItem. Execute runs the subclass's ExecuteCore and
 * reports Ignored instead when MarkItemAsIgnored is set; ShouldExecute defers to
 * ShouldExecuteCore, which allows execution by default. Shared helpers build history entries and
 * debug text and rewrite the item's path for a renamed parent directory, for a conflict copy or
 * for a move. Space, quota, storage and affected-path members return neutral defaults for
 * subclasses to override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.FileSystem;
using Telratro.Localization;
using Telratro.Utils.Text;
using Pri.LongPath;

namespace Telratro.Business
{
    internal abstract class SyncAction : ISyncAction
    {
        // Inside namespace Telratro.Business these names would bind to the classes, not to the services.
        protected static ISettingsProvider SettingsProvider => Core.Services.SettingsProvider;
        protected static ISyncService SyncService => Core.Services.SyncService;

        private readonly SyncItem _item;

        protected SyncAction(SyncItem item)
        {
            _item = item;
        }

        public SyncItem Item
        {
            get { return _item; }
        }

        public ItemState Execute(Core.IProgress<double?> progress)
        {
            var state = ExecuteCore(progress);
            // The work is still done when the item is marked ignored; the flag only changes the
            // reported state.
            return MarkItemAsIgnored ? ItemState.Ignored : state;
        }

        public bool ShouldExecute()
        {
            return ShouldExecuteCore();
        }

        public virtual bool IsNew
        {
            get { return false; }
        }

        protected abstract ItemState ExecuteCore(Core.IProgress<double?> progress);

        protected virtual bool ShouldExecuteCore()
        {
            return true;
        }

        public virtual IEnumerable<Tuple<string, bool>> AffectedPaths
        {
            get { return Enumerable.Empty<Tuple<string, bool>>(); }
        }

        public abstract string Description { get; }
        public long? ChangeId { get; set; }
        public bool IsCausedByFullSync { get; set; }
        public string Cause { get; set; }
        public DateTime? RetryTime { get; set; }

        public string DebugDescription
        {
            get
            {
                // Example: Cause "rename", full sync and ChangeId 42 give "<action> (caused by:
                // rename, Full sync, ChangeId 42)"; with none of them set only the action's own
                // text is returned.
                var details = string.Empty;
                var debugProperties = new List<string>();
                if (!string.IsNullOrEmpty(Cause))
                    debugProperties.Add(Cause);
                if (IsCausedByFullSync)
                    debugProperties.Add("Full sync");
                if (ChangeId.HasValue)
                    debugProperties.Add("ChangeId " + ChangeId);

                if (debugProperties.Any())
                    details = string.Format(" (caused by: {0})", string.Join(", ", debugProperties));


                return string.Format("{0}{1}", this, details);
            }
        }

        public virtual HistoryEntry CreateHistoryEntry()
        {
            return new HistoryEntry
            {
                Name = Item.Name,
                DirectoryName = Path.GetDirectoryName(Item.RelativePath),
                IsDirectory = Item.IsDirectory,
                DateUtc = DateTime.UtcNow,
                ActionKind = Kind,
                Direction = Direction,
                IsNew = IsNew
            };
        }

        public virtual string GetNotificationMessage(string changeOrigin)
        {
            return null;
        }

        public abstract SyncActionKind Kind { get; }

        public abstract SyncActionDirection Direction { get; }

        public IFileSystemEntry AnalyzedLocalFile { get; set; }

        public bool MarkItemAsIgnored { get; set; }

        public virtual long SpaceRequired
        {
            get { return 0; }
        }

        public virtual bool AllowedWhenQuotaExceeded
        {
            get { return false; }
        }

        public virtual bool UpdateStorage(StorageInfo storage)
        {
            return false;
        }

        public virtual void UpdateForDirectoryRenamed(string oldRelativePath, string newRelativePath)
        {
            var relativePath = Item.RelativePath;
            // Only the length of oldRelativePath is used: "A\B\f.txt" renamed from "A\B" to "C"
            // becomes "C\f.txt". The item's path must start with the old path.
            Item.RelativePath = newRelativePath + relativePath.Substring(oldRelativePath.Length);
        }

        /// <summary>
        /// Tries conflict names built from the localized format, the original name and this
        /// machine's name until one is free both on disk under the sync folder and in the sync
        /// database. The item then gets an Id of 0 and state None so it is treated as a new item.
        /// </summary>
        public virtual void RenameForConflict()
        {
            var relativePath = Item.RelativePath;
            // GetDirectoryName may return null for a path at the root; an empty string keeps
            // Path.Combine usable.
            var directory = Path.GetDirectoryName(relativePath) ?? string.Empty;
            var filename = Path.GetFileNameWithoutExtension(relativePath);
            var extension = Path.GetExtension(relativePath);
            var machineName = Environment.MachineName;

            var i = 1;
            var database = Services.DbFactory.GetSyncDatabase();
            var fileSystem = Services.FileSystem;
            var root = Services.SettingsProvider.Settings.SyncFolder;
            string localFile;
            do
            {
                string iteration = null;
                // The first attempt has no counter; the second adds " (2)", the third " (3)", and
                // so on.
                if (i > 1)
                    iteration = string.Format(" ({0})", i);

                var newName = LocalizedStrings.ConflictFileNameFormat.Format(new { filename, machineName, iteration });
                // Name and RelativePath change on every attempt, so the database check below looks
                // up the candidate path.
                Item.Name = newName + extension;
                Item.RelativePath = Path.Combine(directory, newName + extension);
                localFile = Path.Combine(root, Item.RelativePath);
                ++i;
            } while (fileSystem.Exists(localFile) || database.Items.Exists(Item.RelativePath));

            Item.Id = 0;
            Item.State = ItemState.None;
        }

        public virtual void UpdateNameAndParent(string name, string relativePath, long? parentId)
        {
            // Sets the three values as given, without deriving one from another.
            Item.Name = name;
            Item.RelativePath = relativePath;
            Item.ParentId = parentId;
        }
    }
}
