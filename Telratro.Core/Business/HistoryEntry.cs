using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// One completed sync operation in the operation history. The Old* names are set for renames
	/// and moves.
	/// </summary>
	public class HistoryEntry
	{
		public string Name { get; set; }

		public string DirectoryName { get; set; }

		public string OldName { get; set; }

		public string OldDirectoryName { get; set; }

		public bool IsDirectory { get; set; }

		/// <summary>
		/// Whether a transfer added the item rather than modified it.
		/// </summary>
		public bool IsNew { get; set; }

		public DateTime DateUtc { get; set; }

		public SyncActionKind ActionKind { get; set; }

		public SyncActionDirection Direction { get; set; }

		// Columns of the first OperationHistory schema, which its insert statement fills.
		public SyncActionKind SyncAction => ActionKind;
		public string RelativePath => System.IO.Path.Combine(DirectoryName ?? string.Empty, Name ?? string.Empty);
		public string ParentRelativePath => DirectoryName ?? string.Empty;
		public DateTime SyncedAt => DateUtc;
	}
}
