/*
 * Keeps the single sync info row, read by SingleRowId, and gives a default SyncInfo when the row
 * is absent.
 */
using System.Data.SqlServerCe;
using System.Linq;
using Telratro.Core.Business;
using Telratro.Core.Data;

namespace Telratro.Data
{
	internal class SyncInfoRepository : RepositoryBase<SyncInfo>, ISyncInfoRepository
	{
		public SyncInfoRepository(SqlCeConnection connection)
			: base(connection)
		{
		}

		public SyncInfo GetInfo()
		{
			return Query(Queries.SyncInfoRepository_Get, new { Id = SyncInfo.SingleRowId }).FirstOrDefault() ?? new SyncInfo();
		}

		public void SetInfo(SyncInfo info)
		{
			// An update touching zero rows means the row is not there yet, so it is inserted
			// instead.
			if (Execute(Queries.SyncInfoRepository_Update, info) == 0)
			{
				Execute(Queries.SyncInfoRepository_Insert, info);
			}
		}

		public void Reset()
		{
			Execute(Queries.SyncInfoRepository_Update, new SyncInfo());
		}
	}
}
