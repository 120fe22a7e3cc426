namespace Telratro.Core.Business
{
	/// <summary>
	/// What a sync action does. Uploads and downloads are both transfers (the queue merges them by
	/// that kind, and the direction tells them apart).
	/// </summary>
	public enum SyncActionKind
	{
		None = 0,

		/// <summary>
		/// A file or folder is copied to the other side, added there or replacing the older one.
		/// </summary>
		Transfer = 1,

		Delete = 2,

		Rename = 3,

		Move = 4
	}
}
