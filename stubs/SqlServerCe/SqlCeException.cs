// Stand-in for System.Data.SqlServerCe.SqlCeException (SQL Server Compact is not served): an engine
// error with SQL Server Compact's native error number where the code tests one (25016 duplicate key,
// 25035 file in use); other SQLite errors keep SQLite's own result code.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, int nativeError, Exception innerException = null)
            : base(message, innerException)
        {
            NativeError = nativeError;
        }

        public int NativeError { get; }

        internal static SqlCeException From(SqliteException e)
        {
            int code = (int)e.ErrorCode;
            switch (code)
            {
                case 19: // SQLITE_CONSTRAINT: a duplicate value in a unique index
                    return new SqlCeException(e.Message, 25016, e);
                case 5: // SQLITE_BUSY
                case 6: // SQLITE_LOCKED: the file is in use by another connection
                    return new SqlCeException(e.Message, 25035, e);
                case 11: // SQLITE_CORRUPT
                case 26: // SQLITE_NOTADB: the file is corrupted or not a database
                    return new SqlCeException(e.Message, 25017, e);
                case 14: // SQLITE_CANTOPEN: the database file cannot be found
                    return new SqlCeException(e.Message, 25046, e);
                default:
                    return new SqlCeException(e.Message, code, e);
            }
        }
    }
}
