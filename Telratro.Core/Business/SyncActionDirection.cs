namespace Telratro.Core.Business
{
	/// <summary>
	/// The side a sync action changes: the server (the change was made locally) or the local sync
	/// folder (the change came from the server).
	/// </summary>
	public enum SyncActionDirection
	{
		None = 0,

		ToRemote = 1,

		ToLocal = 2
	}
}
