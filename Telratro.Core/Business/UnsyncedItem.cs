using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// An item whose sync failed or was refused, shown in the events center. Two entries are equal
	/// when they record the same failure, whenever it happened and whether it was read.
	/// </summary>
	public class UnsyncedItem
	{
		public string RelativePath { get; set; }

		/// <summary>
		/// Set for renames and moves.
		/// </summary>
		public string OldRelativePath { get; set; }

		public bool IsDirectory { get; set; }

		public SyncActionKind ActionKind { get; set; }

		public SyncActionDirection Direction { get; set; }

		/// <summary>
		/// Whether an exception caused it (its message is in ErrorText).
		/// </summary>
		public bool IsError { get; set; }

		public UnsyncedCause Cause { get; set; }

		public string ErrorText { get; set; }

		public DateTime DateUtc { get; set; }

		public bool IsRead { get; set; }

		/// <summary>
		/// The database's id of the entry.
		/// </summary>
		public long Id { get; set; }

		// Columns of the UnsyncedItem table under the names its statements use.
		public UnsyncedCause Reason { get { return Cause; } set { Cause = value; } }
		public DateTime DetectedAt { get { return DateUtc; } set { DateUtc = value; } }

		public override bool Equals(object obj)
		{
			var other = obj as UnsyncedItem;
			return other != null
				&& RelativePath == other.RelativePath
				&& OldRelativePath == other.OldRelativePath
				&& IsDirectory == other.IsDirectory
				&& ActionKind == other.ActionKind
				&& Direction == other.Direction
				&& IsError == other.IsError
				&& Cause == other.Cause
				&& ErrorText == other.ErrorText;
		}

		public override int GetHashCode()
		{
			return (RelativePath ?? string.Empty).GetHashCode() ^ (int) Cause;
		}
	}
}
