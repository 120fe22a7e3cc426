/*
 * Declares storage for history entries: text search with sort columns, paged by start and count
 * (100 by default), match counting, appending and clearing.
 */
using System.Collections.Generic;

using Telratro.Core.Business;

namespace Telratro.Core.Data
{
	public interface IHistoryEntryRepository : IEnumerable<HistoryEntry>
	{
		IEnumerable<HistoryEntry> Search(string searchText, string sortColumns, int start = 0, int count = 100);
		int Count(string searchText);
		void Add(HistoryEntry entry);
		void Clear();
	}
}
