/*
 * Opens one SQL Server Compact file per email under the application data folder, and hands out
 * repositories that all share that single connection. The constructor builds a password from the
 * email. When asked, it verifies and repairs the existing file or creates a new one. It then opens
 * the connection and runs the schema upgrade. Disposed is raised both by Dispose and when
 * something else disposes the connection. Reset clears each repository in turn.
 */
using System;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Pri.LongPath;
using Telratro.Core;
using Telratro.Core.Data;
using Telratro.Utils.Collections;
using Telratro.Utils.Diagnostics;

namespace Telratro.Data
{
    public class SyncDatabase : ISyncDatabase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SyncDatabase));

        private readonly IItemRepository _items;
        private readonly INotificationRepository _notifications;

        private readonly SqlCeConnection _connection;

        private readonly IUnsyncedItemRepository _unsyncedItems;
        private readonly IHistoryEntryRepository _operationHistory;
        private readonly IServerDirectoryChangeRepository _serverDirectoryChanges;
        private readonly ISyncInfoRepository _syncInfo;
        private readonly ICrmNotificationRepository _crmNotifications;

        private static string _lastConnectionString;

        public SyncDatabase(string email, bool createOrUpgrade)
        {
            // The repositories are given this instance before its connection string is set, so the
            // string must be in place before any of them runs a query.
            _connection = new SqlCeConnection();
            // Dispose detaches this handler first, so the warning only fires when the connection
            // is disposed elsewhere.
            _connection.Disposed += ConnectionDisposedUnexpectedly;

            _items = new ItemRepository(_connection);
            _notifications = new NotificationRepository(_connection);

            _unsyncedItems = new UnsyncedItemRepository(_connection);
            _operationHistory = new HistoryEntryRepository(_connection);
            _serverDirectoryChanges = new ServerDirectoryChangeRepository(_connection);
            _syncInfo = new SyncInfoRepository(_connection);
            _crmNotifications = new CrmNotificationRepository(_connection);

            string databaseFile = Path.Combine(SoftwareInfo.AppDataPath, email + ".sdf");
            string password = MakeDbPassword(email);

            var builder = new SqlCeConnectionStringBuilder();
            builder.DataSource = databaseFile;
            builder.Password = password;
            // For SQL Server Compact, MaxDatabaseSize is in megabytes, so the file may reach 1024
            // MB. FlushInterval is in seconds. CaseSensitive false makes string comparisons ignore
            // case.
            builder.MaxDatabaseSize = 1024;
            builder.CaseSensitive = false;
            builder.FlushInterval = 1;

            bool exists = File.Exists(databaseFile);
            if (createOrUpgrade)
            {
                if (exists)
                {
                    VerifyAndRepairDb(builder.ConnectionString, databaseFile, ref createOrUpgrade);
                }
                else
                {
                    CreateDatabase(builder.ConnectionString);
                }
            }
            // The connection string is set only after verify, repair or create have run through
            // their own SqlCeEngine, so this connection does not hold the file open while they
            // work.
            _connection.ConnectionString = builder.ConnectionString;
            _connection.Open();

            // The upgrade runs on the open connection, for new and existing files alike.
            if (createOrUpgrade)
                DbUpgradeManager.Upgrade(_connection);
        }

        private void ConnectionDisposedUnexpectedly(object sender, EventArgs e)
        {
            // The thread id and name are logged because disposal can be triggered from any thread.
            // The event is then passed on as this object's Disposed.
            var thread = Thread.CurrentThread;
            _log.WarnFormat("Connection has been closed unexpectedly on thread {0} (Name: {1})", thread.ManagedThreadId,
                            thread.Name);
            OnDisposed();
        }

        /// <summary>
        /// Conditional removes calls to this method, and the evaluation of their arguments, from
        /// builds without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private static void LogConnectionString(string connectionString)
        {
            // The last logged string is static, so an unchanged connection string is logged only
            // once across all instances.
            if (connectionString != _lastConnectionString)
            {
                var masked = new SqlCeConnectionStringBuilder(connectionString ?? string.Empty);
                if (!string.IsNullOrEmpty(masked.Password))
                    masked.Password = "***";
                _log.DebugFormat("Connection string: {0}", masked.ConnectionString);
                _lastConnectionString = connectionString;
            }
        }

        private static void CreateDatabase(string connectionString)
        {
            _log.Info("Creating database");
            using (var engine = new SqlCeEngine(connectionString))
            {
                engine.CreateDatabase();
            }
        }

        private static void VerifyAndRepairDb(string connectionString, string databaseFile, ref bool createOrUpgrade)
        {
            _log.Debug("Verifying database");
            try
            {
                using (var engine = new SqlCeEngine(connectionString))
                {
                    // A failed enhanced check leads to Repair with RecoverAllPossibleRows, which
                    // keeps every row it can read.
                    if (!engine.Verify(VerifyOption.Enhanced))
                    {
                        _log.Info("Database appears to be corrupted, trying to repair...");
                        engine.Repair(connectionString, RepairOption.RecoverAllPossibleRows);
                        _log.Info("Database repair succeeded.");
                    }
                }
            }
            catch (SqlCeException e)
            {
                // Deleting the file loses all local data and leaves a new, empty database.
                // Exceptions other than SqlCeException are not caught here and propagate to the
                // caller.
                if (e.NativeError != 25035 /* File is in use; can't repair */)
                {
                    // Something unexpected happened; delete and recreate database
                    _log.Error("Error verifying and repairing database; deleting and recreating.", e);

                    File.Delete(databaseFile);
                    CreateDatabase(connectionString);
                    createOrUpgrade = true;
                }
                else
                {
                    _log.Warn("Database file is in use, can't verify integrity nor repair.");
                }
            }
        }

        public IItemRepository Items
        {
            get { return _items; }
        }

        public INotificationRepository Notifications
        {
            get { return _notifications; }
        }

        public IUnsyncedItemRepository UnsyncedItems
        {
            get { return _unsyncedItems; }
        }

        public IHistoryEntryRepository OperationHistory
        {
            get { return _operationHistory; }
        }

        public IServerDirectoryChangeRepository ServerDirectoryChanges
        {
            get { return _serverDirectoryChanges; }
        }

        public ISyncInfoRepository SyncInfo
        {
            get { return _syncInfo; }
        }

        public ICrmNotificationRepository CrmNotifications
        {
            get { return _crmNotifications; }
        }

        public void Dispose()
        {
            // Detaching first stops the warning path from also raising Disposed. A second call to
            // Dispose still raises Disposed again.
            _connection.Disposed -= ConnectionDisposedUnexpectedly;
            _connection.Dispose();
            OnDisposed();
        }

        public event EventHandler Disposed;

        protected virtual void OnDisposed()
        {
            // The local copy keeps a handler removed on another thread between the check and the
            // call from causing a null call.
            var eh = Disposed;
            if (eh != null)
                eh(this, EventArgs.Empty);
        }

        private static string MakeDbPassword(string email)
        {
            if (email == null)
                throw new ArgumentNullException("email");

            // This doesn't aspire to anything but being
            // opaque to the casual user.
            // Do NOT make this look anything like an
            // actual password (we don't want users to
            // naively try to use it)

            byte[] obfuscation =
                Encoding.ASCII.GetBytes("<obfuscation-key>");
            // Lowercasing makes the password the same for any letter case of the email. Each UTF-8
            // byte is XORed with the byte at the same position of the repeated sequence. Zip stops
            // at the end of the email, and Take caps the result at 20 bytes, so an 8-byte email
            // gives 8 bytes.
            return Encoding.UTF8.GetBytes(email.ToLowerInvariant())
                .Zip(obfuscation.RepeatForever(), (x, y) => unchecked((byte)(x ^ y)))
                .Take(20)
                .ToArray()
                .ToHexString();
        }

        public void Reset()
        {
            // Each Clear runs and commits separately, so if one throws, the repositories cleared
            // before it stay cleared.
            SyncInfo.Reset();
            Items.Clear();
            ServerDirectoryChanges.Clear();
            Notifications.Clear();
            CrmNotifications.Clear();
            OperationHistory.Clear();
            UnsyncedItems.Clear();
        }
    }
}
