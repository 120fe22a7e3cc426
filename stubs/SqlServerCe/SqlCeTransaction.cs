// Stand-in for System.Data.SqlServerCe.SqlCeTransaction and CommitMode (SQL Server Compact is not
// served): a SQLite transaction on the connection's database file.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum CommitMode
    {
        /// <summary>Flush to the file when committing (SQLite always does).</summary>
        Immediate
    }

    public class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; }

        protected override DbConnection DbConnection => _connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit()
        {
            try
            {
                Inner.Commit();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        public void Commit(CommitMode mode)
        {
            Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            // A transaction disposed without a commit is rolled back.
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
