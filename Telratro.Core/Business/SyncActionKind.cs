namespace Telratro.Core.Business
{
	/// <summary>
	/// What a sync action does. Uploads and downloads are both transfers (the queue merges them by
	/// that kind, and the direction tells them apart), so the names of one kind share its value
	/// (ToString may give any of them).
	/// </summary>
	public enum SyncActionKind
	{
		None = 0,

		/// <summary>
		/// A file or folder is copied to the other side, added there or replacing the older one.
		/// </summary>
		Transfer = 1,
		Insert = Transfer,
		Update = Transfer,
		UploadFile = Transfer,
		Download = Transfer,
		Added = Transfer,

		Delete = 2,
		DeleteLocal = Delete,
		Removed = Delete,

		Rename = 3,
		Renamed = Rename,

		Move = 4,
		Moved = Move
	}
}
