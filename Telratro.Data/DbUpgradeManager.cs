/*
 * Brings the local SQL Server Compact schema up to the newest version by running numbered upgrade
 * steps. The static constructor finds every method here marked with UpgradeStepAttribute and
 * orders them by version. Upgrade reads the stored version, runs each higher step in its own
 * transaction and records that step's version in the same transaction. A database that stopped
 * partway thus resumes at the first step that was not committed. Adding a step means adding a
 * method with the step signature and the next version number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;
using Dapper;
using log4net;
using Telratro.Core.Business;
using Telratro.Utils.Reflection;

namespace Telratro.Data
{
	internal static class DbUpgradeManager
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(DbUpgradeManager));
		private static readonly IList<UpgradeStep> _upgradeSteps;
		private delegate void UpgradeStepAction(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction);

		/// <summary>
		/// Each marked method is bound to UpgradeStepAction. A marked method with another signature
		/// makes CreateDelegate throw here, which leaves the class unusable with a
		/// TypeInitializationException. Steps take the attribute's version and description, and
		/// IsFailureAllowed keeps its default of false.
		/// </summary>
		static DbUpgradeManager()
		{
			_upgradeSteps = typeof(DbUpgradeManager)
				.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)
				.Select(m => new { m, attr = m.GetAttribute<UpgradeStepAttribute>(false) })
				.Where(e => e.attr != null)
				.OrderBy(e => e.attr.Version)
				.Select(e => new UpgradeStep(e.attr.Version, (UpgradeStepAction)Delegate.CreateDelegate(typeof(UpgradeStepAction), e.m), e.attr.Description))
				.ToList().AsReadOnly();
		}

		public static void Upgrade(SqlCeConnection connection)
		{
			var currentVersion = GetCurrentSchemaVersion(connection);
			// Only steps above the stored version run, so a new database runs all steps from 1 and
			// one at version 5 runs only 6 to 9.
			foreach (var step in _upgradeSteps.Where(s => s.Version > currentVersion).OrderBy(s => s.Version))
			{
				try
				{
					// If the step or the version update throws, Commit is never reached and
					// disposing the transaction rolls the step back. Since every step here has
					// IsFailureAllowed false, the error is logged and rethrown, and no later step
					// runs.
					using (var transaction = connection.BeginTransaction())
					{
						_log.InfoFormat("Upgrading database: {0}", step.Description);
						// Every step gets the version read before the loop, not the previous
						// step's number: from a new database, step 3 is given 0.
						step.Action(connection, currentVersion, transaction);
						SetCurrentSchemaVersion(connection, step.Version, transaction);

						transaction.Commit(CommitMode.Immediate);
					}
				}
				catch (Exception e)
				{
					_log.Error(string.Format("Upgrade step {0} ({1}) failed", step.Version, step.Description), e);
					if (!step.IsFailureAllowed)
					{
						throw;
					}
				}
			}
		}

		private const string SchemaVersionKey = "SchemaVersion";

		/// <summary>
		/// Writes the version as text to the row keyed SchemaVersion, for example "4" after step 4.
		/// The update needs that row to exist, and InitDb inserts it.
		/// </summary>
		private static void SetCurrentSchemaVersion(System.Data.Common.DbConnection connection, int version, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_UpdateSchemaVersion, new { Id = SchemaVersionKey, Value = version.ToString() }, transaction);
		}

		/// <summary>
		/// With no table named DbInfo the query is not run and 0 is returned, so every step runs. A
		/// missing SchemaVersion row also gives 0 through SingleOrDefault.
		/// </summary>
		private static int GetCurrentSchemaVersion(System.Data.Common.DbConnection connection)
		{
			var schema = connection.GetSchema("Tables");
			var hasDbInfoTable = schema.AsEnumerable().Where(t => t.Field<string>("TABLE_NAME") == "DbInfo").Any();
			if (hasDbInfoTable)
			{
				return connection.Query<int>(Queries.DbUpgradeManager_GetSchemaVersion, new { Id = SchemaVersionKey }).SingleOrDefault();
			}

			return 0;
		}

		/// <summary>
		/// Creates the first tables and seeds the SchemaVersion row with "0". This insert must come
		/// before SetCurrentSchemaVersion, which then sets the row to 1 in the same transaction.
		/// </summary>
		[UpgradeStep(1, "Initial schema")]
		private static void InitDb(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_InitDb_CreateDbInfo, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_InitDb_CreateSyncItem, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_InitDb_CreateNotification, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_InitDb_InsertDbInfo, new { Id = SchemaVersionKey, Value = "0" }, transaction);
		}

		[UpgradeStep(2, "v1.1: add UnsyncedItem table")]
		private static void Upgrade2(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade2_CreateUnsyncedItem, null, transaction);
		}

		[UpgradeStep(3, "v1.2: add OperationHistory table")]
		private static void Upgrade3(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade3_CreateOperationHistory, null, transaction);
		}

		[UpgradeStep(4, "v1.2.0.2: add ServerDirectoryChange and SyncInfo tables")]
		private static void Upgrade4(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade4_CreateServerDirectoryChange, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_Upgrade4_CreateSyncInfo, null, transaction);
		}

		[UpgradeStep(5, "v1.8.0.1: add CrmNotification table")]
		private static void Upgrade5(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade5_CreateCrmNotification, null, transaction);
		}

		[UpgradeStep(6, "v1.15.0.2: add MD5 and SHA1 columns")]
		private static void Upgrade6(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade6_AddMD5, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_Upgrade6_AddSHA1, null, transaction);

			// Touch the info record, so new values get saved into database even when they are null
			connection.Execute(Queries.SyncInfoRepository_Update, new SyncInfo(), transaction);
		}

		[UpgradeStep(7, "v2.0.0.0: add Recurse column")]
		private static void Upgrade7(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade7_AddRecurse, null, transaction);
		}

		[UpgradeStep(8, "v2.0.0.1: add Share columns in SyncItem")]
		private static void Upgrade8(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			connection.Execute(Queries.DbUpgradeManager_Upgrade8_AddIsWritableShare, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_Upgrade8_AddIsSharedFolder, null, transaction);
			connection.Execute(Queries.DbUpgradeManager_Upgrade8_AddIsSharedFolderChild, null, transaction);
		}

		/// <summary>
		/// Each entry becomes one ALTER TABLE statement, for example "ALTER TABLE SyncItem ADD
		/// ParentId bigint NULL". The columns are nullable, so existing rows get null in them. If
		/// any column already exists, its statement throws and the whole step is not committed.
		/// </summary>
		[UpgradeStep(9, "add the columns of the entities that the tables lack")]
		private static void Upgrade9(System.Data.Common.DbConnection connection, int startingVersion, SqlCeTransaction transaction)
		{
			foreach (var column in new[]
			{
				"SyncItem ADD ParentId bigint NULL", "SyncItem ADD Name nvarchar(400) NULL", "SyncItem ADD MimeType nvarchar(200) NULL",
				"OperationHistory ADD Name nvarchar(400) NULL", "OperationHistory ADD DirectoryName nvarchar(400) NULL",
				"OperationHistory ADD OldName nvarchar(400) NULL", "OperationHistory ADD OldDirectoryName nvarchar(400) NULL",
				"OperationHistory ADD ActionKind int NULL", "OperationHistory ADD Direction int NULL",
				"OperationHistory ADD IsNew bit NULL", "OperationHistory ADD DateUtc datetime NULL",
				"UnsyncedItem ADD OldRelativePath nvarchar(400) NULL", "UnsyncedItem ADD IsDirectory bit NULL",
				"UnsyncedItem ADD ActionKind int NULL", "UnsyncedItem ADD Direction int NULL",
				"UnsyncedItem ADD IsError bit NULL", "UnsyncedItem ADD ErrorText nvarchar(4000) NULL",
				"ServerDirectoryChange ADD Id bigint NULL", "ServerDirectoryChange ADD ItemId bigint NULL"
			})
			{
				connection.Execute("ALTER TABLE " + column, null, transaction);
			}
		}

		/// <summary>
		/// Pairs a bound step method with its version and description. IsFailureAllowed tells
		/// Upgrade to log a failing step and go on instead of rethrowing.
		/// </summary>
		private class UpgradeStep
		{
			private readonly int _version;
			private readonly UpgradeStepAction _action;
			private readonly string _description;
			private readonly bool _isFailureAllowed;

			public UpgradeStep(int version, UpgradeStepAction action, string description, bool isFailureAllowed = false)
			{
				_version = version;
				_action = action;
				_description = description;
				_isFailureAllowed = isFailureAllowed;
			}

			public int Version 
			{
				get { return _version; } 
			}
			public UpgradeStepAction Action 
			{
				get { return _action; } 
			}
			public string Description
			{
				get { return _description; }
			}
			public bool IsFailureAllowed
			{
				get { return _isFailureAllowed; }
			}
		}

		/// <summary>
		/// Marks a method as an upgrade step. Its version sets the running order and becomes the
		/// stored schema version once the step commits. Being private and nested, it can only be
		/// applied inside this class.
		/// </summary>
		private class UpgradeStepAttribute : Attribute
		{
			private readonly int _version;
			private readonly string _description;

			public UpgradeStepAttribute(int version, string description)
			{
				_version = version;
				_description = description;
			}

			public int Version
			{
				get { return _version; }
			}
			public string Description
			{
				get { return _description; }
			}
		}
	}
}
