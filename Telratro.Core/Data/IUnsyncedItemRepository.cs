/*
 * Declares storage for unsynced items keyed by relative path, with an unread count and marking all
 * as read.
 */
using System.Collections.Generic;

using Telratro.Core.Business;

namespace Telratro.Core.Data
{
	public interface IUnsyncedItemRepository : IEnumerable<UnsyncedItem>
	{
		int UnreadCount { get; }
		UnsyncedItem GetByPath(string relativePath);
		void Add(UnsyncedItem item);
		void Update(UnsyncedItem item);
		void Delete(string relativePath);
		void MarkAllAsRead();
		void Clear();
	}
}
