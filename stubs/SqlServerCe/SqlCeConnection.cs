// Stand-in for System.Data.SqlServerCe.SqlCeConnection (SQL Server Compact is not served): a
// DbConnection (so Dapper can use it) on the SQLite database file named by Data Source.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private SqliteConnection _inner;
        private string _connectionString = string.Empty;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? string.Empty; }
        }

        public override string Database => string.Empty;

        public override string DataSource => new SqlCeConnectionStringBuilder(_connectionString).DataSource;

        /// <summary>
        /// Reports the SQLite library's version in this stub, unlike SQL Server Compact, which
        /// reports its own engine version.
        /// </summary>
        public override string ServerVersion => "SQLite " + SqliteConnection.SQLiteVersion;

        public override ConnectionState State => _inner != null ? _inner.State : ConnectionState.Closed;

        internal SqliteConnection Inner => _inner;

        internal bool CaseSensitive { get; private set; }

        public override void Open()
        {
            if (_inner != null)
                throw new InvalidOperationException("The connection is already open.");
            var builder = new SqlCeConnectionStringBuilder(_connectionString);
            _inner = SqliteFile.Open(builder, true);
            CaseSensitive = builder.CaseSensitive;
        }

        public override void Close()
        {
            if (_inner != null)
            {
                _inner.Dispose();
                _inner = null;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        }

        /// <summary>
        /// This stub ignores the isolation level and starts SQLite's default transaction, unlike
        /// SQL Server Compact, which applies the requested level.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (_inner == null)
                throw new InvalidOperationException("The connection is not open.");
            try
            {
                return new SqlCeTransaction(this, _inner.BeginTransaction());
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand(this);
        }

        public override DataTable GetSchema(string collectionName)
        {
            if (_inner == null)
                throw new InvalidOperationException("The connection is not open.");
            return _inner.GetSchema(collectionName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            // Component.Dispose raises the Disposed event.
            base.Dispose(disposing);
        }
    }
}
