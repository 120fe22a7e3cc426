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
	}
}
