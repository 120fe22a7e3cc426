namespace Telratro.Core.Business
{
	/// <summary>
	/// The side a sync action changes: the server (the change was made locally) or the local sync
	/// folder (the change came from the server). The names of one direction share its value
	/// (ToString may give any of them).
	/// </summary>
	public enum SyncActionDirection
	{
		None = 0,

		ToRemote = 1,
		Up = ToRemote,
		Upload = ToRemote,
		Cloud = ToRemote,
		Remote = ToRemote,

		ToLocal = 2,
		Local = ToLocal,
		Incoming = ToLocal
	}
}
