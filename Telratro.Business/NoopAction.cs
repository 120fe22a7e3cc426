/*
 * Settles an item that needs no transfer. When the item's state is Deleted, the database record
 * stored at its relative path is removed if one exists. Every execution returns Synchronized. The
 * action reports no description, no kind and no direction, and CreateHistoryEntry returns null, so
 * it has no history entry of its own.
 */
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Data;
using static Telratro.Core.Services;
using Telratro.Utils.Text;

namespace Telratro.Business
{
    class NoopAction : SyncAction
    {
        public NoopAction(SyncItem item)
            : base(item)
        {
        }

        /// <summary>
        /// The lookup is by relative path, not id, so any record at that path is removed, whatever
        /// its id.
        /// </summary>
        protected override ItemState ExecuteCore(IProgress<double?> progress)
        {
            ISyncDatabase database = DbFactory.GetSyncDatabase();

            if (Item.State == ItemState.Deleted)
            {
                SyncItem itemToDelete = database.Items.GetByPath(Item.RelativePath);
                if (itemToDelete != null)
                {
                    database.Items.Delete(itemToDelete);
                }
            }

            return ItemState.Synchronized;
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        public override SyncActionKind Kind
        {
            get { return SyncActionKind.None; }
        }

        public override SyncActionDirection Direction
        {
            get { return SyncActionDirection.None; }
        }

        public override HistoryEntry CreateHistoryEntry()
        {
            return null;
        }

        public override string ToString()
        {
            return StringTemplate.Format("Noop {Item}", this);
        }
    }
}
