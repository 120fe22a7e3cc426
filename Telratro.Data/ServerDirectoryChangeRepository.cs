using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Telratro.Core.Business;
using Telratro.Core.Data;

namespace Telratro.Data
{
	public class ServerDirectoryChangeRepository : RepositoryBase<ServerDirectoryChange>, IServerDirectoryChangeRepository
	{
		// Rows are keyed on the path; the change's id and its folder's id are kept beside it.
		private const string SetInsertedColumns = "UPDATE ServerDirectoryChange SET Id = @Id, ItemId = @ItemId WHERE RelativePath = @RelativePath;";
		private const string GetPathById = "SELECT RelativePath FROM ServerDirectoryChange WHERE Id = @Id;";

		public ServerDirectoryChangeRepository(SqlCeConnection connection)
			: base(connection)
		{
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<ServerDirectoryChange> GetEnumerator()
		{
			return Query(Queries.ServerDirectoryChangeRepository_All).GetEnumerator();
		}

		public void Add(ServerDirectoryChange change)
		{
			Add(change, null);
		}

		/// <summary>
		/// A null transaction runs the statement in a transaction of its own.
		/// </summary>
		private void Add(ServerDirectoryChange change, SqlCeTransaction transaction)
		{
			Execute(Queries.ServerDirectoryChangeRepository_Insert + SetInsertedColumns, change, transaction);
		}

		/// <summary>
		/// The statements find a change by its path: this gives the path of the change with this id.
		/// </summary>
		private string GetPath(long id, SqlCeTransaction transaction = null)
		{
			return QueryScalar<string>(GetPathById, new { Id = id }, transaction).GetValueOrDefault(null);
		}

		public void Delete(long id)
		{
			Execute(Queries.ServerDirectoryChangeRepository_Delete, new { RelativePath = GetPath(id) });
		}

		public void Clear()
		{
			Clear(null);
		}

		private void Clear(SqlCeTransaction transaction)
		{
			Execute(Queries.ServerDirectoryChangeRepository_Clear, null, transaction);
		}

		public void ClearComplete()
		{
			Execute(Queries.ServerDirectoryChangeRepository_ClearComplete);
		}

		/// <summary>
		/// All inserts, and the optional clear, run in one transaction, so the batch lands together
		/// or not at all.
		/// </summary>
		public void TryAddAll(IEnumerable<ServerDirectoryChange> changes, bool clear)
		{
			using (var transaction = BeginTransaction())
			{
				if (clear)
				{
					Clear(transaction);
				}

				foreach (var change in changes)
				{
					try
					{
						Add(change, transaction);
					}
					catch (SqlCeException e)
					{
						// Skip duplicate change
						if (e.NativeError != 25016)
						{
							throw;
						}
					}
				}

				transaction.Commit(CommitMode.Immediate);
			}
		}

		public void IncrementActionCount(long id)
		{
			// A change that was never stored has no path to count under.
			var relativePath = GetPath(id);
			if (relativePath != null)
				Execute(Queries.ServerDirectoryChangeRepository_IncrementActionCount, new { RelativePath = relativePath });
		}

		public void DecrementActionCount(long id)
		{
			// Decrement and conditional delete share a transaction, so a change is removed in the
			// same commit that drops its action count to none.
			using (var transaction = BeginTransaction())
			{
				var relativePath = GetPath(id, transaction);
				Execute(Queries.ServerDirectoryChangeRepository_DecrementActionCount, new { RelativePath = relativePath }, transaction);
				Execute(Queries.ServerDirectoryChangeRepository_DeleteIfNoActions, new { RelativePath = relativePath }, transaction);

				transaction.Commit(CommitMode.Immediate);
			}
		}
	}
}
