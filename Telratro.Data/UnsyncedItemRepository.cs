/*
 * Stores unsynced items in the local database, looks them up by relative path, and counts and
 * marks the unread ones. Add inserts the row and then fills its other columns through
 * SetInsertedColumns. Update and Delete go through GetByPath to find the stored row.
 */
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
		// The item's own columns, which the insert statement leaves out.
		private const string SetInsertedColumns = "UPDATE UnsyncedItem SET OldRelativePath = @OldRelativePath, IsDirectory = @IsDirectory, ActionKind = @ActionKind, Direction = @Direction, IsError = @IsError, ErrorText = @ErrorText WHERE Id = SCOPE_IDENTITY();";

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
				return QueryScalar<int>(Queries.UnsyncedItemRepository_UnreadCount).Value;
			}
		}

		public UnsyncedItem GetByPath(string relativePath)
		{
			// SingleOrDefault gives null when no row has the path, and throws if more than one
			// does.
			return Query(Queries.UnsyncedItemRepository_GetByPath, new { RelativePath = relativePath }).SingleOrDefault();
		}

		public void Add(UnsyncedItem item)
		{
			Execute(Queries.UnsyncedItemRepository_Insert + SetInsertedColumns, item);
		}

		/// <summary>
		/// Replaces the entry recorded for the item's path: the caller passes a new item, without
		/// the stored one's id.
		/// </summary>
		public void Update(UnsyncedItem item)
		{
			// Delete and Add run as separate commands, so an Add that throws leaves the path with
			// no entry.
			Delete(item.RelativePath);
			Add(item);
		}

		public void Delete(string relativePath)
		{
			// The stored row's id is looked up first; with no item at the path, Id is null.
			Execute(Queries.UnsyncedItemRepository_Delete, new { GetByPath(relativePath)?.Id });
		}

		public void MarkAllAsRead()
		{
			Execute(Queries.UnsyncedItemRepository_MarkAllAsRead, new { IsRead = true });
		}

		public void Clear()
		{
			Execute(Queries.UnsyncedItemRepository_Clear);
		}
	}
}
