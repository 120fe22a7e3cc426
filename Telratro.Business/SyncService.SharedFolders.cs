using System.Collections.Generic;
using System.Linq;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Utils.Collections;

namespace Telratro.Business
{
    public partial class SyncService
    {
        /// <summary>
        /// Gives the distinct shared folder roots of the items: the shared folder each item is in
        /// or is, or null for an item outside every shared folder.
        /// </summary>
        private ICollection<SyncItem> GetSharedFolderRoots(IEnumerable<SyncItem> items)
        {
            ISyncDatabase db = _dbFactory.GetSyncDatabase();
            // A parent that is not in the database yet ends the walk up as an item with no parent.
            return items
                .Select(item => GetSharedFolderRoot(item, id => db.Items.GetById(id) ?? new SyncItem()))
                .DistinctBy(root => root?.Id)
                .ToList();
        }
    }
}
