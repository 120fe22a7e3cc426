using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using Telratro.Core.Business;
using Telratro.Core.Data;

namespace Telratro.Data
{
	public class UnsyncedItemRepository : RepositoryBase<UnsyncedItem>, IUnsyncedItemRepository
	{
		public UnsyncedItemRepository(SqlCeConnection connection)
			: base(connection)
		{
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<UnsyncedItem> GetEnumerator()
		{
			return Query(Queries.UnsyncedItemRepository_All).GetEnumerator();
		}

		public int UnreadCount
		{
			get {
				// Value throws if the scalar query returns null.
				return QueryScalar<int>(Queries.UnsyncedItemRepository_UnreadCount).Value;
			}
		}

		/// <summary>
		/// The relative path is bound to the parameter named id.
		/// </summary>
		public UnsyncedItem GetByPath(string relativePath)
		{
			return Query(Queries.UnsyncedItemRepository_GetByPath, new { id = relativePath }).SingleOrDefault();
		}

		public void Add(UnsyncedItem item)
		{
			Execute(Queries.UnsyncedItemRepository_Insert, item);
		}

		public void Update(UnsyncedItem item)
		{
			Execute(Queries.UnsyncedItemRepository_Update, item);
		}

		public void Delete(string relativePath)
		{
			Execute(Queries.UnsyncedItemRepository_Delete, new { id = relativePath });
		}

		public void MarkAllAsRead()
		{
			Execute(Queries.UnsyncedItemRepository_MarkAllAsRead);
		}

		public void Clear()
		{
			Execute(Queries.UnsyncedItemRepository_Clear);
		}
	}
}
