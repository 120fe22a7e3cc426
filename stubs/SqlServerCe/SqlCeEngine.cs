// Stand-in for System.Data.SqlServerCe.SqlCeEngine, VerifyOption and RepairOption (SQL Server Compact
// is not served): creates, verifies and repairs the SQLite file named by a connection string.
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public enum VerifyOption
    {
        /// <summary>Checks the whole file, indexes included (SQLite's integrity_check).</summary>
        Enhanced
    }

    public enum RepairOption
    {
        /// <summary>Keeps every row that can still be read.</summary>
        RecoverAllPossibleRows
    }

    public sealed class SqlCeEngine : IDisposable
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>Creates an empty database file; an existing file is an error.</summary>
        public void CreateDatabase()
        {
            var builder = new SqlCeConnectionStringBuilder(_connectionString);
            if (File.Exists(builder.DataSource))
                throw new SqlCeException("The database file already exists: " + builder.DataSource, 25114);
            SqliteFile.Open(builder, false).Dispose();
        }

        public bool Verify(VerifyOption option)
        {
            using (var connection = SqliteFile.Open(new SqlCeConnectionStringBuilder(_connectionString), true))
            {
                try
                {
                    return "ok".Equals(SqliteFile.Scalar(connection, "PRAGMA integrity_check"));
                }
                catch (SqliteException e)
                {
                    throw SqlCeException.From(e);
                }
            }
        }

        /// <summary>
        /// Rebuilds the file: the schema and every row that can be read are copied into a new file,
        /// which then replaces the damaged one.
        /// </summary>
        public void Repair(string connectionString, RepairOption option)
        {
            var builder = new SqlCeConnectionStringBuilder(connectionString ?? _connectionString);
            var damagedFile = builder.DataSource;
            var repaired = new SqlCeConnectionStringBuilder(builder.ConnectionString) { DataSource = damagedFile + ".repair" };
            File.Delete(repaired.DataSource);
            try
            {
                using (var connection = SqliteFile.Open(repaired, false))
                {
                    using (var attach = connection.CreateCommand())
                    {
                        attach.CommandText = "ATTACH DATABASE @file AS damaged";
                        attach.Parameters.AddWithValue("@file", damagedFile);
                        attach.ExecuteNonQuery();
                    }
                    var tables = new List<string>();
                    using (var schema = connection.CreateCommand())
                    {
                        // Tables first, then their indexes; SQLite's own tables come with AUTOINCREMENT.
                        schema.CommandText = "SELECT type, name, sql FROM damaged.sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite[_]%' ORDER BY type = 'index'";
                        var definitions = new List<string>();
                        using (var reader = schema.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.GetString(0) == "table")
                                    tables.Add(reader.GetString(1));
                                definitions.Add(reader.GetString(2));
                            }
                        }
                        foreach (var definition in definitions)
                            SqliteFile.Scalar(connection, definition);
                    }
                    foreach (var table in tables)
                    {
                        try
                        {
                            SqliteFile.Scalar(connection, "INSERT INTO main.\"" + table + "\" SELECT * FROM damaged.\"" + table + "\"");
                        }
                        catch (SqliteException)
                        {
                            // The rows of this table cannot be read; the table stays empty.
                        }
                    }
                }
                File.Copy(repaired.DataSource, damagedFile, true);
            }
            catch (SqliteException e)
            {
                throw SqlCeException.From(e);
            }
            finally
            {
                File.Delete(repaired.DataSource);
            }
        }

        public void Dispose()
        {
        }
    }
}
