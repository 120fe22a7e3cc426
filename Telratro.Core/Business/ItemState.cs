namespace Telratro.Core.Business
{
	/// <summary>
	/// Sync state of an item, stored as a number in the database (the SQL selects directories in
	/// error with State = 3). The parts of the code name the same states differently, so the names
	/// of one state share its value (ToString may give any of them).
	/// </summary>
	public enum ItemState
	{
		/// <summary>
		/// Not in the database yet: a successful action adds the item rather than updating it.
		/// </summary>
		None = 0,
		New = None,
		Added = None,

		/// <summary>
		/// Same on both sides.
		/// </summary>
		Synchronized = 1,
		Synced = Synchronized,
		Current = Synchronized,
		Committed = Synchronized,

		/// <summary>
		/// Gone from both sides: the item's row is removed.
		/// </summary>
		Deleted = 2,
		Normal = Deleted,

		/// <summary>
		/// The last action on the item failed or the item was refused.
		/// </summary>
		Error = 3,
		ErrorSent = Error,
		Warning = Error,

		/// <summary>
		/// The action had nothing to do, e.g. the file to upload was gone.
		/// </summary>
		Skipped = 4,

		/// <summary>
		/// Left out of the sync by the ignore rules.
		/// </summary>
		Ignored = 5
	}
}
