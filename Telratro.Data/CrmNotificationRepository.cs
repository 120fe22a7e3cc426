/*
 * Stores CRM notifications in the local database by id, reads one back by id and empties the
 * table. GetById yields null when no row has the id.
 */
using System;
using System.Data.SqlServerCe;
using System.Linq;
using Telratro.Core.Business;
using Telratro.Core.Data;

namespace Telratro.Data
{
	public class CrmNotificationRepository : RepositoryBase<CrmNotification>, ICrmNotificationRepository
	{
		public CrmNotificationRepository(SqlCeConnection connection)
			: base(connection)
		{
		}

		public CrmNotification GetById(int id)
		{
			return Query(Queries.CrmNotificationRepository_GetById, new { Id = id }).SingleOrDefault();
		}

		public void Add(CrmNotification notification)
		{
			// Delete and insert share one transaction, and it is committed only after both
			// succeed, so re-adding an id replaces its row. A null message is stored as an empty
			// string.
			using (var transaction = BeginTransaction())
			{
				Execute(Queries.CrmNotificationRepository_Delete, new { Id = notification.Id }, transaction);
				// The table's other columns have no counterpart in the notification; one stored here
				// has been read.
				var now = DateTime.UtcNow;
				Execute(Queries.CrmNotificationRepository_Insert, new { notification.Id, Action = string.Empty, Content = notification.Message ?? string.Empty, Language = string.Empty, IsRead = true, ReceivedDateTime = now, FromDateTime = now, ToDateTime = now, Internal = false, SavedAt = now }, transaction);

				transaction.Commit(CommitMode.Immediate);
			}
		}

		public void Clear()
		{
			Execute(Queries.CrmNotificationRepository_Clear);
		}
	}
}
