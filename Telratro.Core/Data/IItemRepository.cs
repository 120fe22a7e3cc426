/*
 * Declares storage for sync items that are looked up by numeric id or by relative path, with child
 * listing, state and hash updates, file statistics and search by mime type.
 */
using System.Collections.Generic;

using Telratro.Core.Business;

namespace Telratro.Core.Data
{
	public interface IItemRepository : IEnumerable<SyncItem>
	{
		SyncItem GetById(long id);
		SyncItem GetByPath(string relativePath);
		IEnumerable<SyncItem> GetChildren(SyncItem parent);
		IEnumerable<SyncItem> GetDirectoriesWithErrors();
		void Add(SyncItem item);
		void Delete(SyncItem item);
		void Delete(long id);
		void Update(SyncItem item);
		void AddOrUpdate(SyncItem item);
		/// <summary>
		/// Takes the item's previous relative path so that the stored paths of its descendants can
		/// be adjusted to match the item.
		/// </summary>
		void AdjustRelativePathForDescendants(SyncItem item, string oldRelativePath);
		void Clear();
		bool Exists(string relativePath);
		void UpdateState(long id, ItemState state);

        FileStatistics GetFileStatistics();

        void UpdateHashes(IEnumerable<SyncItem> items);

        IEnumerable<SyncItem> FindByMimeType(string mimeType);
    }
}
