using System;
using System.Collections.Generic;
using Telratro.Core.FileSystem;

namespace Telratro.Core.Business
{
	/// <summary>
	/// One sync step on one item, queued by the sync engine and run by the queue.
	/// </summary>
	public interface ISyncAction
	{
		SyncItem Item { get; }
		SyncActionKind Kind { get; }
		SyncActionDirection Direction { get; }

		/// <summary>
		/// Runs the step and returns the item's resulting state.
		/// </summary>
		ItemState Execute(IProgress<double?> progress);
		bool ShouldExecute();
		bool IsNew { get; }

		/// <summary>
		/// Paths (relative to the sync folder, with whether they are directories) that the step
		/// changes on disk, so the file watcher ignores them meanwhile.
		/// </summary>
		IEnumerable<Tuple<string, bool>> AffectedPaths { get; }
		string Description { get; }
		string DebugDescription { get; }

		/// <summary>
		/// The server change the step comes from, if any.
		/// </summary>
		long? ChangeId { get; set; }
		bool IsCausedByFullSync { get; set; }
		string Cause { get; set; }
		/// <summary>
		/// Not before this time (UTC) when set.
		/// </summary>
		DateTime? RetryTime { get; set; }

		HistoryEntry CreateHistoryEntry();
		string GetNotificationMessage(string changeOrigin);

		IFileSystemEntry AnalyzedLocalFile { get; set; }
		bool MarkItemAsIgnored { get; set; }

		long SpaceRequired { get; }
		bool AllowedWhenQuotaExceeded { get; }
		/// <summary>
		/// Applies the step's effect to the storage figures; true when they changed.
		/// </summary>
		bool UpdateStorage(StorageInfo storage);

		void UpdateForDirectoryRenamed(string oldRelativePath, string newRelativePath);
		void RenameForConflict();
		void UpdateNameAndParent(string name, string relativePath, long? parentId);
	}
}
