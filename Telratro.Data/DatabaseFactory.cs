/*
 * Gives each thread its own sync database and tracks them all by managed thread id, so they can be
 * closed together. GetSyncDatabase opens one on a thread's first call and caches it in a
 * thread-local slot. Disposing it raises Disposed, whose handler clears the calling thread's
 * record and slot, so the next call opens a new one. ThreadHelper's cleanup event closes the
 * current thread's database. Email is read only when a database is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Telratro.Core.Data;
using Telratro.Utils.Threading;

namespace Telratro.Data
{
	public class DatabaseFactory : IDatabaseFactory
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(DatabaseFactory));

		private ThreadLocal<ISyncDatabase> _connection = new ThreadLocal<ISyncDatabase>();
		private readonly Dictionary<int, ISyncDatabase> _allConnections = new Dictionary<int, ISyncDatabase>();

		public DatabaseFactory()
		{
			ThreadHelper.ThreadCleanup += ThreadHelper_ThreadCleanup;
		}

		public string Email { get; set; }

		public ISyncDatabase GetSyncDatabase()
		{
			var db = _connection.Value;
			if (db == null)
			{
				var thread = Thread.CurrentThread;
				_log.DebugFormat("Opening database connection on thread {0} (Name: {1})", thread.ManagedThreadId, thread.Name);
				db = new SyncDatabase(Email, false);
				db.Disposed += DbDisposed;
				lock (_allConnections)
				{
					_allConnections[thread.ManagedThreadId] = db;
				}
				_connection.Value = db;
			}
			return db;
		}

		private void DbDisposed(object sender, EventArgs e)
		{
			var thread = Thread.CurrentThread;
			_log.DebugFormat("Database connection on thread {0} has been closed", thread.ManagedThreadId);
			lock (_allConnections)
			{
				_allConnections.Remove(thread.ManagedThreadId);
			}
			_connection.Value = null;
		}

		public void CloseCurrentConnection()
		{
			var db = _connection.Value;
			if (db != null)
			{
				var thread = Thread.CurrentThread;
				_log.DebugFormat("Closing database connection on thread {0} (Name: {1})", thread.ManagedThreadId, thread.Name);
				db.Dispose();
			}
		}

		public void CloseAllConnections()
		{
			_log.Debug("Closing all database connections");
			lock (_allConnections)
			{
				// The loop walks a copy because each Dispose raises Disposed, whose handler
				// removes from the dictionary under this same lock, which this thread already
				// holds. The new ThreadLocal then drops every thread's cached database.
				foreach (var connection in _allConnections.ToList())
				{
					_log.DebugFormat("Closing database connection for thread {0}", connection.Key);
					connection.Value.Dispose();
				}

				_allConnections.Clear();
				_connection = new ThreadLocal<ISyncDatabase>();
			}
			_log.Debug("All database connections are closed");
		}

		public void CreateOrUpgradeDatabase(bool reset)
		{
			using (var db = new SyncDatabase(Email, true))
			{
				if (reset)
				{
					db.Reset();
				}
			}
		}

		#region Event handlers

		private void ThreadHelper_ThreadCleanup(object sender, EventArgs e)
		{
			CloseCurrentConnection();
		}

		#endregion
	}
}
