using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Telratro.Core.Business;
using Telratro.Core.Data;

namespace Telratro.Data
{
	public class ServerDirectoryChangeRepository : RepositoryBase<ServerDirectoryChange>, IServerDirectoryChangeRepository
	{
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
		/// A null transaction runs the statement on its own, outside any transaction.
		/// </summary>
		private void Add(ServerDirectoryChange change, SqlCeTransaction transaction)
		{
			Execute(Queries.ServerDirectoryChangeRepository_Insert, change, transaction);
		}

		public void Delete(long id)
		{
			Execute(Queries.ServerDirectoryChangeRepository_Delete, new { Id = id });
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
			Execute(Queries.ServerDirectoryChangeRepository_IncrementActionCount, new { Id = id });
		}

		public void DecrementActionCount(long id)
		{
			// Decrement and conditional delete share a transaction, so a change is removed in the
			// same commit that drops its action count to none.
			using (var transaction = BeginTransaction())
			{
				Execute(Queries.ServerDirectoryChangeRepository_DecrementActionCount, new { Id = id }, transaction);
				Execute(Queries.ServerDirectoryChangeRepository_DeleteIfNoActions, new { Id = id }, transaction);

				transaction.Commit(CommitMode.Immediate);
			}
		}
	}
}
