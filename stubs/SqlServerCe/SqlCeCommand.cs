// Stand-in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact is not served): runs the
// command's T-SQL on SQLite after TSqlDialect has adapted it. Dapper creates these through
// SqlCeConnection.CreateCommand.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public SqlCeCommand(SqlCeConnection connection)
        {
            _connection = connection;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get { return _inner.CommandTimeout; }
            set { _inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _inner.CommandType; }
            set { _inner.CommandType = value; }
        }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public override bool DesignTimeVisible { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        public override void Cancel()
        {
            _inner.Cancel();
        }

        /// <summary>
        /// Does nothing in this stub, unlike SQL Server Compact, where Prepare creates a compiled
        /// version of the command on the data source.
        /// </summary>
        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            return Run(() => _inner.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            return Run(() => _inner.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(() => _inner.ExecuteReader(behavior));
        }

        private T Run<T>(Func<T> execute)
        {
            if (_connection == null || _connection.Inner == null)
                throw new InvalidOperationException("The command needs an open connection.");
            _inner.Connection = _connection.Inner;
            _inner.Transaction = _transaction?.Inner;
            _inner.CommandText = TSqlDialect.ToSqlite(CommandText, _inner.Parameters, _connection.CaseSensitive);
            try
            {
                return execute();
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
