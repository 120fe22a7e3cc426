/*
 * Keeps string keys as flags in a table. Get counts the rows for a key, and Set inserts a row only
 * when Get reports none. Each call runs one SQL text from Queries through the base helpers.
 */
using System.Data.SqlServerCe;
using Telratro.Core.Data;

namespace Telratro.Data
{
    public class NotificationRepository : RepositoryBase, INotificationRepository
    {
        public NotificationRepository(SqlCeConnection connection)
            : base(connection)
        {
        }

        public bool Get(string key)
        {
            var count = QueryScalar<int>(Queries.NotificationRepository_Get, new {Key = key});
            // Only a count of exactly 1 reads as set. Both no result and a count above 1 give
            // false.
            return count.HasValue && count.Value == 1;
        }

        public void Set(string key)
        {
            // The check and the insert are two separate statements, and each gets its own
            // transaction.
            if (!Get(key))
                Execute(Queries.NotificationRepository_Set, new {Key = key});
        }

        public void Delete(string key)
        {
            Execute(Queries.NotificationRepository_Delete, new {Key = key});
        }

        public void Clear()
        {
            Execute(Queries.NotificationRepository_Clear);
        }
    }
}
