// Stand-in for System.Data.SqlServerCe.SqlCeConnectionStringBuilder (SQL Server Compact is not
// served): the connection string keys the code sets, read back by SqlCeConnection and SqlCeEngine.
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlCeConnectionStringBuilder()
        {
        }

        public SqlCeConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        /// <summary>
        /// Kept in the connection string only: Debian's SQLite has no encryption, so the file is
        /// stored unencrypted.
        /// </summary>
        public string Password
        {
            get { return Get("Password"); }
            set { this["Password"] = value; }
        }

        /// <summary>Size limit in megabytes (SQL Server Compact's default is 256).</summary>
        public int MaxDatabaseSize
        {
            get { return int.Parse(Get("Max Database Size") ?? "256", CultureInfo.InvariantCulture); }
            set { this["Max Database Size"] = value; }
        }

        /// <summary>False (the default) makes text comparisons ignore case.</summary>
        public bool CaseSensitive
        {
            get { return bool.Parse(Get("Case Sensitive") ?? "false"); }
            set { this["Case Sensitive"] = value; }
        }

        /// <summary>
        /// Seconds between flushes of committed transactions. SQLite writes every commit through to
        /// the file, which is at least as durable.
        /// </summary>
        public int FlushInterval
        {
            get { return int.Parse(Get("Flush Interval") ?? "10", CultureInfo.InvariantCulture); }
            set { this["Flush Interval"] = value; }
        }

        private string Get(string key)
        {
            object value;
            return TryGetValue(key, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }
    }
}
