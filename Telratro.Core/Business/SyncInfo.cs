using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// Sync state of the account's database: when the last full sync ended and the last server
	/// change seen; null when there was none.
	/// </summary>
	public class SyncInfo
	{
		public DateTime? LastFullSyncDateUtc { get; set; }

		public long? LastSeenChangeId { get; set; }

		/// <summary>
		/// The table holds a single row, under this id.
		/// </summary>
		public const int SingleRowId = 1;

		// Columns of the SyncInfo table under the names its statements use; the sequence id is -1
		// while no change was seen.
		public int Id => SingleRowId;
		public bool IsSynchronized => LastSeenChangeId != null;
		public long LastServerSequenceId { get { return LastSeenChangeId ?? -1; } set { LastSeenChangeId = value < 0 ? (long?)null : value; } }
		public DateTime? LastSync { get { return LastFullSyncDateUtc; } set { LastFullSyncDateUtc = value; } }
		public string LastSyncClient { get; set; }
		public string LastSyncUser { get; set; }
	}
}
