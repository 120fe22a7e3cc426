/*
 * Uploads one local file or folder from the sync folder to the server and records the outcome on
 * its SyncItem. The constructor works out once whether the name must become Unicode composed form
 * (NFC), and which free path the renamed item gets. ExecuteCore then renames the local entry and
 * holds a read handle on files. It also fills in the id and state from the sync database, makes
 * sure every parent folder exists on the server, and creates the folder or uploads the file.
 * ShouldExecuteCore skips items the database already matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Pri.LongPath;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using static Telratro.Core.Services;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.IO;
using Telratro.Utils.Text;

namespace Telratro.Business
{
    class UploadAction : SyncAction
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(UploadAction));

        /// <summary>
        /// Target relative path after NFC conversion. It equals Item.RelativePath when no rename is
        /// needed, and AffectedPaths and EnsureFormCName test exactly that equality.
        /// </summary>
        private string _relativePathWithFormCName;
        private bool _isNew;

        public UploadAction(SyncItem item)
            : base(item)
        {
            _relativePathWithFormCName = GetRelativePathWithFormCName();
        }

        private string GetRelativePathWithFormCName()
        {
            if (!PathHelper.IsNFC(Item.Name))
            {
                // Handle OSX differences on Unicode composition (NFC and NFD)
                string formCName = PathHelper.ToNFC(Item.Name);

                // A null directory part is treated as empty, so Combine yields just the name.
                string relativeDir = Path.GetDirectoryName(Item.RelativePath) ?? String.Empty;
                string nameWithoutExt = Path.GetFileNameWithoutExtension(formCName);
                string ext = Path.GetExtension(formCName);

                string relativePathWithFormCName = Path.Combine(relativeDir, formCName);

                string syncFolder = SettingsProvider.Settings.SyncFolder;

                // find first available file name
                int i = 0;
                // Tries the plain NFC name first. After that it tries the localized conflict
                // format with an empty suffix, then with " (1)", " (2)" and so on, stopping at the
                // first path not present in the sync folder. The extension stays outside the
                // template, so "x.txt" keeps ".txt" on every candidate.
                while (FileSystem.Exists(Path.Combine(syncFolder, relativePathWithFormCName)))
                {
                    string suffix = "";
                    if (i > 0)
                        suffix = String.Format(" ({0})", i);

                    string newName = StringTemplate.Format(LocalizedStrings.UnicodeConflictFileNameFormat,
                                                   new { nameWithoutExt, suffix }) + ext;
                    relativePathWithFormCName = Path.Combine(relativeDir, newName);

                    i++;
                }

                return relativePathWithFormCName;
            }

            return Item.RelativePath;
        }

        public override bool IsNew
        {
            get { return _isNew; }
        }

        public override IEnumerable<Tuple<string, bool>> AffectedPaths
        {
            get
            {
                // Nothing is reported when no rename happens; otherwise both the old path and the
                // new path are affected.
                if (_relativePathWithFormCName != Item.RelativePath)
                {
                    yield return Tuple.Create(Item.RelativePath, Item.IsDirectory);
                    yield return Tuple.Create(_relativePathWithFormCName, Item.IsDirectory);
                }
            }
        }

        protected override ItemState ExecuteCore(Telratro.Core.IProgress<double?> progress)
        {
            var settings = SettingsProvider.Settings;
            var entry = FileSystem.GetExistingFileOrDirectory(Path.Combine(settings.SyncFolder, Item.RelativePath));
            if (entry == null)
            {
                // upload of a file/folder that doesn't exists! (skip it)
                return ItemState.Skipped;
            }

            try
            {
                // The rename happens before the lock, so the read handle opens the entry at its
                // final path.
                entry = EnsureFormCName(entry);

                // For files, the using block holds an open read handle for the whole server
                // exchange. For folders, LockFile returns null, which using accepts without
                // disposing anything.
                using (LockFile(entry))
                {
                    var db = DbFactory.GetSyncDatabase();

                    // update item state according to DB content
                    if (Item.State == ItemState.None)
                    {
                        // Only an item without a state is filled from the database; an item that
                        // already has a state keeps its own Id and State.
                        var persisted = db.Items.GetByPath(Item.RelativePath);
                        if (persisted != null)
                        {
                            // correctly set Id and State of an item that went trough an insert or update
                            Item.Id = persisted.Id;
                            Item.State = persisted.State;
                        }
                    }

                    // make sure the parent directory is already on the server
                    var parentDir = EnsureParentDirectory(db);

                    if (Item.IsDirectory)
                    {
                        try
                        {
                            // create the directory on the server and update its modification date and name
                            var dir = (IDirectoryItem) entry;
                            RefreshDir(dir);
                            // CreateFolder is expected to set Item.Id, and a zero id afterwards is
                            // treated as failure.
                            SyncClient.CreateFolder(Item);

                            if (Item.Id == 0)
                                throw new ItemNotFoundException("The server didn't return a valid item id");
                        }
                        catch (EntityNameAlreadyInUseException ex)
                        {
                            // folder already exists, attempts to get the real one and update id/modification date
                            if (Item.Id != 0)
                            {
                                // I don't know what to do if a different folder in the same path has the same name.
                                _log.Error("Server item already exists with a different id", ex);
                                // Rethrown when the item already had an id, because adopting the
                                // server folder would replace that id.
                                throw;
                            }

                            // Matches names ignoring case under the current culture. It then
                            // adopts the server's id, name and date, so the local record follows
                            // the existing folder.
                            var serverFolder =
                                SyncClient.GetItems(parentDir.Id).FirstOrDefault(
                                    i => String.Equals(i.Name, Item.Name, StringComparison.CurrentCultureIgnoreCase));

                            if (serverFolder == null)
                                throw new SynchronizationException("Folder already exists but was not found on server");

                            Item.Id = serverFolder.Id;
                            Item.Name = serverFolder.Name;
                            Item.ModificationDateUtc = serverFolder.ModificationDateUtc;
                        }
                    }
                    else
                    {
                        // support overwritten during upload (see IsNew)
                        var previousId = Item.Id;

                        // check if it's a new file
                        _isNew = (previousId == 0);

                        // refresh file metadata
                        var file = (IFileItem)entry;
                        // Size and modification date are read just before the upload, so the
                        // server gets current metadata.
                        RefreshFile(file);

                        // upload file to the server and update its modification date
                        SyncClient.UploadItem(Item, file, progress);

                        // UploadItem is expected to fill Item.Id; zero is treated as failure.
                        if (Item.Id == 0)
                            throw new ItemNotFoundException("The server didn't return a valid item id");

                        // server version increase for an overwritten file
                        if (previousId > 0 && Item.Id != previousId)
                        {
                            // Example: a previousId of 40 with a returned id of 57 deletes
                            // database row 40. A previousId of 0 marks a new file and never
                            // reaches this branch.
                            _log.DebugFormat("Item {0} became versioned as a result of the last upload", Item);

                            // new item is created for the uploaded file with reverse delta, so delete the previous one
                            db.Items.Delete(previousId);

                            // item will be re-inserted and get its previous state
                            Item.State = ItemState.None;
                        }
                    }
                }

                // Reported after the lock is released, so the file handle is already closed.
                progress.Report(1); // item uploaded

                return ItemState.Synchronized;
            }
            catch (System.IO.FileNotFoundException)
            {
                _log.DebugFormat("{0}: file not found, operation skipped", this);
                // A file that vanishes mid-upload ends as Skipped rather than as an error; other
                // exceptions propagate.
                return ItemState.Skipped;
            }
        }

        private IFileSystemEntry EnsureFormCName(IFileSystemEntry fileOrDir)
        {
            if (_relativePathWithFormCName != Item.RelativePath)
            {
                var oldRelativePath = Item.RelativePath;
                _log.InfoFormat("Unicode encoding conflict for file '{0}', renaming it to '{1}'",
                            Item.RelativePath, _relativePathWithFormCName);
                string path = Path.Combine(SettingsProvider.Settings.SyncFolder, _relativePathWithFormCName);
                fileOrDir.MoveTo(path);
                Item.RelativePath = _relativePathWithFormCName;
                // Name follows the new path, so server calls use the NFC name. The queue filter
                // below matches ToRemote transfers, which are the Kind and Direction this class
                // returns, so queued uploads under a renamed folder also get the new path.
                Item.Name = Path.GetFileName(_relativePathWithFormCName);
                // update relevant sync items
                QueueManager.UpdateActionsForDirectoryRenamed(oldRelativePath, _relativePathWithFormCName,
                    a => a.Direction == SyncActionDirection.ToRemote && a.Kind == SyncActionKind.Transfer);

                // need to have updated info
                return FileSystem.GetExistingFileOrDirectory(path);
            }

            return fileOrDir;
        }

        /// <summary>
        /// Returns false when a database row exists for the path and the refreshed local item
        /// equals it, so unchanged items are not uploaded again. No row means true.
        /// </summary>
        protected override bool ShouldExecuteCore()
        {
            try
            {
                // check if file is outdated
                var item = DbFactory.GetSyncDatabase().Items.GetByPath(Item.RelativePath);
                if (item != null)
                {
                    // refreshes last modification date 
                    Refresh();

                    // hack to compare local item without loosing the state toString representation
                    Item.SHA1 = null; Item.MD5 = null;

                    if (SyncItemEqualityComparer.Default.Equals(Item, item))
                    {
                        if (!Item.IsDirectory)
                        {
                            try
                            {
                                // restore info stored in the DB (file attributes are not stored in the sync folder metadata)

                                // sometimes the local filesystem gets a newer (but the same) last write time (miliseconds),
                                // so we recover it from database
                                var path = Path.Combine(SettingsProvider.Settings.SyncFolder, Item.RelativePath);
                                var file = FileSystem.GetFile(path);
                                if (file != null)
                                {
                                    // Dates are compared at whole-second precision. 12:00:05.300
                                    // against 12:00:05.000 is left alone, while 12:00:06.100
                                    // against 12:00:05.000 is set back to the database value.
                                    if (file.ModificationDateUtc.TruncateToSecond() != item.ModificationDateUtc.TruncateToSecond())
                                        file.ModificationDateUtc = item.ModificationDateUtc;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failing to reset the date only logs a warning; the action is
                                // still skipped.
                                _log.Warn("ShouldExecuteCore: cannot set last modification date on " + Item, ex);
                            }
                        }

                        return false;
                    }
                }

                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                _log.DebugFormat("{0}: file not found, operation skipped", this);
                // A file that is missing during the check also skips the action.
                return false;
            }
        }

        private SyncItem EnsureParentDirectory(ISyncDatabase db)
        {
            // Without a ParentId, the parent is resolved by path and may be created on the server;
            // its id is then stored on the item.
            if (!Item.ParentId.HasValue)
            {
                var parent = GetOrCreateParent(Item.RelativePath);
                if (parent == null)
                {
                    throw new SynchronizationException("The parent item is not in the database");
                }

                Item.ParentId = parent.Id;
                return parent;
            }
            else
            {
                // With a ParentId, the parent is read from the database by id.
                var parent = db.Items.GetById(Item.ParentId.Value);
                return parent;
            }
        }

        /// <summary>
        /// Recursive: a missing ancestor first resolves its own parent, is then looked up among
        /// that parent's server children by name, and is created there if absent. The result is
        /// added to or updated in the database. Example: for a\b\c.txt with only "a" in the
        /// database, the call for a\b finds "a", then fetches or creates "b" under it. A null
        /// grandparent leaves null, which EnsureParentDirectory turns into an exception.
        /// </summary>
        private static SyncItem GetOrCreateParent(string relativePath)
        {
            string parentDirectoryPath = Path.GetDirectoryName(relativePath);
            var syncDb = DbFactory.GetSyncDatabase();
            var parent = syncDb.Items.GetByPath(parentDirectoryPath);

            if (parent == null)
            {
                // this is important when a new folder is created and a child file is copied afterwards
                _log.DebugFormat("Item with path '{0}' not found in database, trying to download or create it",
                    parentDirectoryPath);

                var grandParent = GetOrCreateParent(parentDirectoryPath);
                if (grandParent != null)
                {
                    string parentName = Path.GetFileName(parentDirectoryPath);
                    parent = SyncClient.GetItems(grandParent.Id).FirstOrDefault(i => PathHelper.PathComparer.Equals(i.Name, parentName));

                    if (parent == null)
                    {
                        _log.DebugFormat("Item with path '{0}' not found on server, trying to create it",
                            parentDirectoryPath);

                        // create on server
                        parent = new SyncItem
                                     {
                                         ParentId = grandParent.Id,
                                         RelativePath = parentDirectoryPath,
                                         Name = parentName,
                                         IsDirectory = true,
                                         ModificationDateUtc = DateTime.UtcNow,
                                         State = ItemState.Synchronized,
                                     };
                        // Folders created here are stored as Synchronized, since the server now
                        // holds them.
                        SyncClient.CreateFolder(parent);

                        syncDb.Items.Add(parent);
                    }
                    else
                    {
                        _log.DebugFormat("Item with path '{0}' downloaded from server", parentDirectoryPath);

                        // update somehow
                        parent.RelativePath = parentDirectoryPath;
                        parent.State = ItemState.Synchronized;

                        // The server folder may already be in the database under another path, so
                        // its id decides between insert and update.
                        var persisted = syncDb.Items.GetById(parent.Id);
                        if (persisted == null)
                        {
                            syncDb.Items.Add(parent);
                        }
                        else
                        {
                            _log.DebugFormat("{0} already exists in DB as '{1}', update it.", parent, persisted.Name);
                            syncDb.Items.Update(parent);
                        }
                    }
                }
            }
            return parent;
        }

        private static IDisposable LockFile(IFileSystemEntry entry)
        {
            // The returned stream acts as the lock; disposing it releases the file.
            if (entry is IFileItem)
            {
                var file = (IFileItem)entry;
                return file.OpenRead();
            }

            return null;
        }

        private void Refresh()
        {
            string path = Path.Combine(SettingsProvider.Settings.SyncFolder, Item.RelativePath);
            // Chooses file or folder by the item's flag: a folder refreshes only its date, and a
            // file also its size.
            if (Item.IsDirectory)
            {
                var dir = FileSystem.GetDirectory(path);
                RefreshDir(dir);
            }
            else
            {
                var file = FileSystem.GetFile(path);
                RefreshFile(file);
            }
        }

		private void RefreshFile(IFileItem file)
		{
			Item.ModificationDateUtc = file.ModificationDateUtc;
			Item.Size = file.Size;
		}

        private void RefreshDir(IDirectoryItem dir)
        {
            Item.ModificationDateUtc = dir.ModificationDateUtc;
        }


        public override string Description
        {
            get { return StringTemplate.Format(LocalizedStrings.UploadDescriptionFormat, Item); }
        }

        public override SyncActionKind Kind
        {
            get { return SyncActionKind.Transfer; }
        }

        public override SyncActionDirection Direction
        {
            get { return SyncActionDirection.ToRemote; }
        }

        public override long SpaceRequired
        {
            // Folders need no space; files need their recorded size.
            get { return Item.IsDirectory ? 0 : Item.Size; }
        }

        public override bool UpdateStorage(StorageInfo storage)
        {
            // Folders leave storage unchanged and report false; files add their size to UsedSpace.
            if (Item.IsDirectory)
                return false;

            storage.UsedSpace += Item.Size;
            return true;
        }

        public override void UpdateForDirectoryRenamed(string oldRelativePath, string newRelativePath)
        {
            base.UpdateForDirectoryRenamed(oldRelativePath, newRelativePath);

            // Swaps the renamed prefix: old "a" and new "b" turn "a\x\c.txt" into "b\x\c.txt".
            // Assumes the target path starts with oldRelativePath.
            _relativePathWithFormCName = newRelativePath + _relativePathWithFormCName.Substring(oldRelativePath.Length);
        }

        public override void RenameForConflict()
        {
            base.RenameForConflict();
            // Recomputed after the base renames the item, so the NFC check and the free-name
            // search run on the new name.
            _relativePathWithFormCName = GetRelativePathWithFormCName();
        }

        public override void UpdateNameAndParent(string name, string relativePath, long? parentId)
        {
            base.UpdateNameAndParent(name, relativePath, parentId);
            // Same recomputation after a name or parent change.
            _relativePathWithFormCName = GetRelativePathWithFormCName();
        }

        public override string ToString()
        {
            // The template reads the Item property of this action.
            return StringTemplate.Format("Upload {Item}", this);
        }
    }
}
