/*
 * Stores and queries the operation history, with a text filter, a checked sort order and paging.
 * Search and Count append the same where clause to the shared statements, so Count gives the total
 * that Search pages through for the same text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Text.RegularExpressions;
using Telratro.Core.Business;
using Telratro.Core.Data;
using Telratro.Utils;

namespace Telratro.Data
{
	public class HistoryEntryRepository : RepositoryBase<HistoryEntry>, IHistoryEntryRepository
	{
		/// <summary>
		/// Lets through only a comma-separated list of word names, each optionally followed by asc
		/// or desc, because sortColumns is pasted into the SQL text. "Name asc, DateUtc desc"
		/// passes; "Name + 1" does not.
		/// </summary>
		private static readonly Regex SortColumnsPattern = new Regex(@"^\s*\w+(\s+(asc|desc))?(\s*,\s*\w+(\s+(asc|desc))?)*\s*$", RegexOptions.IgnoreCase);

		// The entry's own columns, which the insert statement leaves out.
		private const string SetInsertedColumns = "UPDATE OperationHistory SET Name = @Name, DirectoryName = @DirectoryName, OldName = @OldName, OldDirectoryName = @OldDirectoryName, ActionKind = @ActionKind, Direction = @Direction, IsNew = @IsNew, DateUtc = @DateUtc WHERE Id = SCOPE_IDENTITY();";

		public HistoryEntryRepository(SqlCeConnection connection)
			: base(connection)
		{
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerable<HistoryEntry> Search(string searchText, string sortColumns, int start = 0, int count = 100)
		{
			if (sortColumns.IsNullOrEmpty() || !SortColumnsPattern.IsMatch(sortColumns))
			{
				sortColumns = "Id desc";
			}
			// Paging uses offset/fetch, which needs an order by clause; start is rows skipped and
			// count the page size, so start 200, count 100 gives rows 201 to 300.
			// HistoryEntryRepository_All already ends with its own order and paging; only its select is used.
			var sql = Queries.HistoryEntryRepository_All.Split(new[] { "ORDER BY" }, StringSplitOptions.None)[0] + GetWhereClause(searchText) + " order by " + sortColumns + " offset @start rows fetch next @count rows only";
			var parameters = new { searchText = searchText, start = start, count = count };
			return Query(sql, parameters);
		}

		public int Count(string searchText)
		{
			// The trailing semicolon is trimmed so the where clause lands inside the statement; a
			// null result counts as 0.
			var sql = Queries.HistoryEntryRepository_Count.TrimEnd(';') + GetWhereClause(searchText);
			var parameters = new { searchText = searchText };
			return QueryScalar<int>(sql, parameters).GetValueOrDefault(0);
		}

		public void Add(HistoryEntry entry)
		{
			// The update finds the new row through SCOPE_IDENTITY, so it is sent in the same
			// command right after the insert.
			Execute(Queries.HistoryEntryRepository_Insert + SetInsertedColumns, entry);
		}

		public void Clear()
		{
			Execute(Queries.HistoryEntryRepository_Clear);
		}

		public IEnumerator<HistoryEntry> GetEnumerator()
		{
			return Query(Queries.HistoryEntryRepository_All, new { Start = 0, Count = int.MaxValue }).GetEnumerator();
		}

		private static string GetWhereClause(string searchText)
		{
			// Search text reaches SQL only as a parameter. The match is a case-insensitive
			// substring of Name or DirectoryName, so "doc" finds "MyDocs". Null or empty text adds
			// no filter.
			if (!searchText.IsNullOrEmpty())
			{
				return " where lower(Name) like '%' + lower(@searchText) + '%' or lower(DirectoryName) like '%' + lower(@searchText) + '%'";
			}
			return string.Empty;
		}
	}
}
