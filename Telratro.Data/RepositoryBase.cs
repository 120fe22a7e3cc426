/*
 * Gives repositories Dapper helpers over one shared SQL Server Compact connection: row queries,
 * single-value reads and statements. Each SQL text and its parameters can be logged at debug
 * level, depending on a per-class setting. The generic subclass fixes the row type for Query. A
 * static constructor makes Dapper write byte arrays as text and read them back from hex text.
 * Execute commits its own transaction when no transaction is passed in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using log4net;
using Telratro.Utils;
using Telratro.Utils.Diagnostics;
using Dapper;
using JetBrains.Annotations;

namespace Telratro.Data
{
    public abstract class RepositoryBase
    {
        private readonly SqlCeConnection _connection;
        private readonly bool _logQueries;
        private readonly ILog _log;

        /// <summary>
        /// This runs once before the type is first used. Dapper's mappings apply to the whole
        /// process, so after this every byte[] parameter or column goes through HexTextHandler.
        /// </summary>
        static RepositoryBase()
        {
            // The MD5/SHA1 columns hold hex text (nvarchar(32)/(40)); the code uses the bytes.
            SqlMapper.RemoveTypeMap(typeof(byte[]));
            SqlMapper.AddTypeHandler(new HexTextHandler());
        }

        protected RepositoryBase(SqlCeConnection connection)
        {
            _connection = connection;
            _log = LogManager.GetLogger(GetType());
            _logQueries = GetLogQueries();
        }

        private bool GetLogQueries()
        {
            // GetType gives the runtime subclass, so the key is, for example,
            // "ItemRepository.logQueries", and each repository is switched separately.
            string key = GetType().Name + ".logQueries";
            string value = ConfigurationManager.AppSettings[key];
            // The comparison ignores case, so "True" enables logging. A missing key or any other
            // value disables it.
            return value != null ? value.ToLower() == "true" : false;
        }

        [StringFormatMethod("format")]
        protected void Log(string format, params object[] args)
        {
            if (_logQueries)
                _log.DebugFormat(format, args);
        }

        protected IEnumerable<T> Query<T>(string sql, object param = null, SqlCeTransaction transaction = null)
        {
            Log("Query: {0} (parameters = {1})", sql, param);
            return _connection.Query<T>(sql, param, transaction);
        }

        protected int Execute(string sql, object param = null, SqlCeTransaction transaction = null)
        {
            Log("Execute: {0} (parameters = {1})", sql, param);
            // transactional is true only when this method opened the transaction itself, so only
            // then does it commit and dispose it.
            bool transactional = false;
            if (transaction == null)
            {
                transactional = true;
                transaction = _connection.BeginTransaction();
            }
            try
            {
                // The result is the affected row count, which AddOrUpdate relies on. If this
                // throws, a transaction opened here is disposed without a commit, while one passed
                // in by a caller is left for that caller to commit or dispose.
                var result = _connection.Execute(sql, param, transaction);
                if (transactional)
                    transaction.Commit(CommitMode.Immediate);
                return result;
            }
            finally
            {
                if (transactional)
                    transaction.Dispose();
            }
        }

        protected Optional<T> QueryScalar<T>(string sql, object param = null, SqlCeTransaction transaction = null)
        {
            Log("QueryScalar: {0} (parameters = {1})", sql, param);
            // Take(1) ignores any extra rows. An empty result gives None rather than default(T),
            // so a caller can tell "no row" apart from a zero value.
            T[] result = _connection.Query<T>(sql, param, transaction).Take(1).ToArray();
            if (result.Length == 0)
                return Optional<T>.None;
            return new Optional<T>(result[0]);
        }

        protected SqlCeTransaction BeginTransaction()
        {
            return _connection.BeginTransaction();
        }

        private class HexTextHandler : SqlMapper.TypeHandler<byte[]>
        {
            public override void SetValue(IDbDataParameter parameter, byte[] value)
            {
                parameter.DbType = DbType.String;
                // The cast to object lets ?? fall back to DBNull.Value when ToHexString yields
                // null.
                parameter.Value = (object)value.ToHexString() ?? DBNull.Value;
            }

            public override byte[] Parse(object value)
            {
                var hex = (string)value;
                // Each byte takes two characters, so "0aff" gives 0x0A and 0xFF. An odd final
                // character is dropped, and a non-hex pair throws FormatException.
                var bytes = new byte[hex.Length / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                return bytes;
            }
        }
    }

    public abstract class RepositoryBase<TEntity> : RepositoryBase
    {
        protected RepositoryBase(SqlCeConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// This only fixes the row type to TEntity for the generic Query.
        /// </summary>
        protected IEnumerable<TEntity> Query(string sql, object param = null, SqlCeTransaction transaction = null)
        {
            return Query<TEntity>(sql, param, transaction);
        }
    }
}
