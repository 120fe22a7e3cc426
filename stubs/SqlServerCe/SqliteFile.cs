// Part of the SQL Server Compact stand-in (System.Data.SqlServerCe): opens the SQLite file behind a
// SQL Server Compact connection string and applies its settings.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqliteFile
    {
        static SqliteFile()
        {
            // Bound to every connection opened from now on.
            SqliteFunction.RegisterFunction(typeof(NoCaseCollation));
            SqliteFunction.RegisterFunction(typeof(NoCaseLike));
        }

        /// <summary>
        /// Opens the file named by Data Source; with mustExist a missing file is an error, as in SQL
        /// Server Compact, otherwise an empty database file is created.
        /// </summary>
        public static SqliteConnection Open(SqlCeConnectionStringBuilder builder, bool mustExist)
        {
            if (string.IsNullOrEmpty(builder.DataSource))
                throw new ArgumentException("The connection string has no Data Source.");
            var sqlite = new SqliteConnectionStringBuilder { DataSource = builder.DataSource, FailIfMissing = mustExist };
            var connection = new SqliteConnection(sqlite.ConnectionString);
            try
            {
                connection.Open();
                long pageSize = (long)Scalar(connection, "PRAGMA page_size");
                Scalar(connection, string.Format(CultureInfo.InvariantCulture, "PRAGMA max_page_count = {0}",
                                                 builder.MaxDatabaseSize * 1024L * 1024L / pageSize));
                // A case-sensitive database puts SQLite's case-sensitive LIKE back in place of NoCaseLike.
                if (builder.CaseSensitive)
                    Scalar(connection, "PRAGMA case_sensitive_like = ON");
                return connection;
            }
            catch (SqliteException e)
            {
                connection.Dispose();
                throw SqlCeException.From(e);
            }
        }

        public static object Scalar(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Replaces SQLite's NOCASE collation (ASCII only) by one that ignores the case of every letter,
    /// used by the text columns of a database that is not case-sensitive for = and ORDER BY.
    /// </summary>
    [SqliteFunction(Name = "NOCASE", FuncType = FunctionType.Collation)]
    internal sealed class NoCaseCollation : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// T-SQL's LIKE: % any run, _ one character, [abc] / [a-z] / [^a] sets, ignoring the case of every
    /// letter. SQLite calls like(pattern, value) for "value LIKE pattern".
    /// </summary>
    [SqliteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class NoCaseLike : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull)
                return DBNull.Value;
            string pattern = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            var regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int close = c == '[' ? pattern.IndexOf(']', i + 1) : -1;
                if (c == '%')
                    regex.Append(".*");
                else if (c == '_')
                    regex.Append('.');
                else if (close > i + 1)
                {
                    string set = pattern.Substring(i + 1, close - i - 1);
                    regex.Append('[').Append(set[0] == '^' ? "^" + Regex.Escape(set.Substring(1)) : Regex.Escape(set)).Append(']');
                    i = close;
                }
                else
                    regex.Append(Regex.Escape(c.ToString()));
            }
            regex.Append('$');
            return Regex.IsMatch(Convert.ToString(args[1], CultureInfo.InvariantCulture), regex.ToString(),
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant |
                RegexOptions.Singleline) ? 1L : 0L;
        }
    }
}
