namespace Telratro.Core.Messages
{
	/// <summary>
	/// Suspended and Error are separate from Idle, so callers can tell a paused or failed sync
	/// from an idle one.
	/// </summary>
	public enum SyncStatus
	{
		Idle,
		Analyzing,
		Synchronizing,
		Suspended,
		Error
	}
}
