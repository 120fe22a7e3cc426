namespace Telratro.Core.Business
{
	/// <summary>
	/// Sync state of an item, stored as a number in the database (the SQL selects directories in
	/// error with State = 3).
	/// </summary>
	public enum ItemState
	{
		/// <summary>
		/// Not in the database yet: a successful action adds the item rather than updating it.
		/// </summary>
		None = 0,

		/// <summary>
		/// Same on both sides.
		/// </summary>
		Synchronized = 1,

		/// <summary>
		/// Gone from both sides: the item's row is removed.
		/// </summary>
		Deleted = 2,

		/// <summary>
		/// The last action on the item failed or the item was refused.
		/// </summary>
		Error = 3,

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
