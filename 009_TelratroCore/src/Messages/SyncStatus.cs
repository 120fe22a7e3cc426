namespace Telratro.Core.Messages
{
	/// <summary>
	/// Suspended and Error are separate from Ready, so callers can tell a paused or failed sync
	/// from an idle one.
	/// </summary>
	public enum SyncStatus
	{
		Ready,
		Analyzing,
		Transferring,
		Suspended,
		Error
	}
}
