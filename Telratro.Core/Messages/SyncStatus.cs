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
		Error,

		// The sync engine and the UI name the states above differently; a name here shares the
		// value of the state it stands for.
		Idle = Ready,
		Finished = Ready,
		Synchronizing = Transferring,
		Stopped = Suspended
	}
}
