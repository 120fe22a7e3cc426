/*
 * Brings a remote item into the sync folder. For a file, the constructor picks an unused temporary
 * name next to the target. ExecuteCore downloads into that temporary file and then replaces or
 * moves it onto the real path, removing the temporary file on any exit. Directories are created
 * instead and, when shared or auto-upload, customized. Before the transfer, missing parent records
 * are fetched from the server and stored. After it, a database record at the same path with a
 * different id is removed. AffectedPaths reports both the target and the temporary path, so both
 * are covered while the action runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using static Telratro.Core.Services;
using Telratro.Localization;
using Telratro.Utils.IO;
using Telratro.Utils.Text;
using Path = Pri.LongPath.Path;
using File = Pri.LongPath.File;

namespace Telratro.Business
{
    class DownloadAction : SyncAction
    {
        /// <summary>
        /// Path relative to the sync folder, fixed at construction. It stays null for directories.
        /// </summary>
        private readonly string _tempRelativePath;
        /// <summary>
        /// Set only inside ExecuteCore, so IsNew reads false until the action has run.
        /// </summary>
        private bool _isNew;

        public DownloadAction(SyncItem item)
            : base(item)
        {
            if (!item.IsDirectory)
            {
                _tempRelativePath = GetTempFile();
            }
        }

        public override bool IsNew
        {
            get { return _isNew; }
        }

        protected override ItemState ExecuteCore(Telratro.Core.IProgress<double?> progress)
        {
            if (Item.Id == 0)
            {
                throw new ItemNotFoundException("Item doesn't have a valid id", null);
            }

            ISyncDatabase database = DbFactory.GetSyncDatabase();
            SyncItem existingSyncItem = database.Items.GetByPath(Item.RelativePath);
            // The item is new when the database has no record at its path. The stored state is
            // carried over only when that record has the same id.
            _isNew = existingSyncItem == null;
            if (existingSyncItem != null && existingSyncItem.Id == Item.Id)
            {
                Item.State = existingSyncItem.State;
            }

            // Parent records must exist in the database before the item itself is placed.
            EnsureParentExists();

            string syncFolder = SettingsProvider.Settings.SyncFolder;
            string localPath = Path.Combine(syncFolder, Item.RelativePath);
            if (Item.IsDirectory)
            {
                FileSystem.GetDirectory(localPath).Create();
                // Customization errors are logged and swallowed, so the created directory still
                // counts as synchronized.
                if (Item.IsSharedFolder || Item.IsWritableShare)
                {
                    try
                    {
                        Shell.CustomizeShareFolder(localPath);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error customizing shared folder", ex);
                    }
                }
                else if (Item.MimeType == SpecialFolderMimeTypes.AutoUploadFolder)
                {
                    try
                    {
                        Shell.CustomizeAutoUploadFolder(localPath);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error customizing auto-upload folder", ex);
                    }
                }
            }
            else
            {
                string tempPath = Path.Combine(syncFolder, _tempRelativePath);
                IFileItem tempFile = FileSystem.GetFile(tempPath);
                // The temporary file's directory is created because the download target sits
                // beside the final path, which may not exist yet.
                tempFile.Parent.Create();
                try
                {
                    SyncClient.DownloadItem(Item, tempFile, progress);

                    // A failure to set the timestamp only logs a warning and does not abort the
                    // download.
                    try
                    {
                        tempFile.ModificationDateUtc = Item.ModificationDateUtc;
                    }
                    catch (IOException ex)
                    {
                        log.Warn(String.Format("Error setting modification date for {0}", Item), ex);
                    }

                    // Replaces an existing file in place; otherwise the temporary file is moved to
                    // the target path.
                    IFileItem otherFile = FileSystem.GetFile(localPath);
                    if (otherFile.Exists())
                    {
                        otherFile.ReplaceWith(tempFile);
                    }
                    else
                    {
                        tempFile.MoveTo(localPath);
                    }
                }
                finally
                {
                    // Runs after success or failure. If the download or the move threw, a leftover
                    // temporary file is removed permanently, not recycled.
                    if (tempFile.Exists())
                    {
                        tempFile.Delete(recycle: false);
                    }
                }
            }

            // A different item previously recorded at this path is dropped, so one path does not
            // map to two ids.
            if (existingSyncItem != null && existingSyncItem.Id != Item.Id)
            {
                database.Items.Delete(existingSyncItem);
            }

            progress.Report(1.0);

            return ItemState.Synchronized;
        }

        /// <summary>
        /// Does nothing when the item has no parent id or the parent is already recorded. Otherwise
        /// the server's logical path for the parent is walked in order, and each item's relative
        /// path is built on the previous one. Names A then B give A and A\B. Items not already
        /// stored are added as Synchronized.
        /// </summary>
        private void EnsureParentExists()
        {
            var database = DbFactory.GetSyncDatabase();
            if (Item.ParentId != null)
            {
                long parentId = Item.ParentId.Value;
                SyncItem existing = database.Items.GetById(parentId);
                if (existing == null)
                {
                    var items = SyncClient.GetLogicalPath(parentId);
                    string prefix = string.Empty;
                    foreach (var item in items)
                    {
                        item.RelativePath = Path.Combine(prefix, item.Name);
                        if (database.Items.GetById(item.Id) == null)
                        {
                            item.State = ItemState.Synchronized;
                            database.Items.Add(item);
                        }

                        prefix = item.RelativePath;
                    }
                }
            }
        }

        public override string Description
        {
            get { return StringTemplate.Format(LocalizedStrings.DownloadDescriptionFormat, Item); }
        }

        public override SyncActionKind Kind
        {
            get { return SyncActionKind.Transfer; }
        }

        public override SyncActionDirection Direction
        {
            get { return SyncActionDirection.ToLocal; }
        }

        public override string ToString()
        {
            return StringTemplate.Format("Download {Item}", this);
        }

        public override IEnumerable<Tuple<string, bool>> AffectedPaths
        {
            get
            {
                yield return Tuple.Create(Item.RelativePath, Item.IsDirectory);

                if (!Item.IsDirectory)
                {
                    yield return Tuple.Create(_tempRelativePath, false);
                }
            }
        }

        public override string GetNotificationMessage(string changeOrigin)
        {
            return StringTemplate.Format(LocalizedStrings.OneItemAddedOrModifiedNotificationFormat, new { Name = Item.Name, Origin = changeOrigin });
        }

        /// <summary>
        /// Trims the item's name from the end to make room for a suffix, so the result keeps the
        /// name's length when possible. For photo.jpg, attempt 0 gives photo~tmp and attempt 1
        /// gives phot~tmp1. A name no longer than the suffix becomes just the suffix. Attempts
        /// continue until no file exists at the candidate path. The result is relative to the sync
        /// folder.
        /// </summary>
        private string GetTempFile()
        {
            var rootPath = SettingsProvider.Settings.SyncFolder;
            // A root-level item has no directory name, so the empty string keeps the candidate in
            // the sync folder itself.
            string parentPath = UncheckedPath.Combine(rootPath, UncheckedPath.GetDirectoryName(Item.RelativePath) ?? string.Empty);
            string fileName = Item.Name;

            string tempPath;
            int attempt = 0;
            bool exists;
            do
            {
                string tempSuffix = "~tmp";
                if (attempt > 0)
                {
                    tempSuffix += attempt.ToString();
                }

                string newFileName = tempSuffix.Length < fileName.Length 
                    ? fileName.Substring(0, fileName.Length - tempSuffix.Length) + tempSuffix 
                    : tempSuffix;

                tempPath = UncheckedPath.Combine(parentPath, newFileName);
                attempt++;
                exists = File.Exists(tempPath);
            }
            while (exists);

            return PathHelper.GetRelativePath(tempPath, rootPath);
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(DownloadAction));
    }
}
