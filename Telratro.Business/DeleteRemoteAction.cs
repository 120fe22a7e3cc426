/*
 * Deletes an item on the server once its local copy is gone. ShouldExecuteCore lets the action run
 * only when nothing exists at the item's path in the sync folder. ExecuteCore rejects items
 * without an id. It asks the server to delete only if the sync database still has a record for
 * that id, and it treats a server-side not-found as success. The first deletion on an account with
 * the recycle bin enabled posts a one-time message. UpdateStorage lowers the tracked used space by
 * the deleted file's size.
 */
using Pri.LongPath;
using Telratro.Core.Business;
using Telratro.Core.Exceptions;
using Telratro.Core.Messages;
using static Telratro.Core.Services;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Text;

namespace Telratro.Business
{
    class DeleteRemoteAction : SyncAction
    {
        public DeleteRemoteAction(SyncItem item)
            : base(item)
        {
        }

        protected override ItemState ExecuteCore(Telratro.Core.IProgress<double?> progress)
        {
            // An id of 0 cannot address a server item, so this throws before any database or
            // server call.
            if (Item.Id == 0)
            {
                throw new ItemNotFoundException("Item doesn't have a valid id", null);
            }
            
            // With no database record for the id, the server call is skipped and the item is still
            // reported as Deleted.
            if (DbFactory.GetSyncDatabase().Items.GetById(Item.Id) != null)
            {
                try
                {
                    SyncClient.DeleteItem(Item.Id);

                    var account = SyncService.AccountInfo;
                    // Posts the first-deletion message only once per account info object, because
                    // the flag is set right after posting. A null account skips the message.
                    if (account != null && account.IsRecycleBinEnabled && !account.RecycleBinAlreadyUsed)
                    {
                        Messenger.Default.Post(this, new FirstDeletionEventArgs());
                        account.RecycleBinAlreadyUsed = true;
                    }
                }
                catch (ItemNotFoundException)
                {
                }
            }
            return ItemState.Deleted;
        }

        /// <summary>
        /// Returns false while any file or directory still exists at the local path, so a
        /// re-created local item is not deleted remotely.
        /// </summary>
        protected override bool ShouldExecuteCore()
        {
            string localPath = Path.Combine(SettingsProvider.Settings.SyncFolder, Item.RelativePath);
            return FileSystem.GetExistingFileOrDirectory(localPath) == null;
        }

        public override string Description
        {
            get { return StringTemplate.Format(LocalizedStrings.DeleteRemoteDescriptionFormat, Item); }
        }

        public override SyncActionKind Kind
        {
            get { return SyncActionKind.Delete; }
        }

        public override SyncActionDirection Direction
        {
            get { return SyncActionDirection.ToRemote; }
        }

        public override bool AllowedWhenQuotaExceeded
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Directories leave storage untouched and return false. For a file, used space 500 with
        /// size 120 becomes 380 and the method returns true.
        /// </summary>
        public override bool UpdateStorage(StorageInfo storage)
        {
            if (Item.IsDirectory)
            {
                return false;
            }
            storage.UsedSpace -= Item.Size;
            return true;
        }

        public override string ToString()
        {
            return StringTemplate.Format("Delete (remote) {Item}", this);
        }
    }
}
