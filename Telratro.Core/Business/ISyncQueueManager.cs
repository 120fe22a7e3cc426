using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// The queue of pending sync actions; Add merges a new action with those queued for the same
	/// path and returns whether it was queued.
	/// </summary>
	public interface ISyncQueueManager
	{
		bool Add(ISyncAction action);
		/// <summary>
		/// The next action due, or null.
		/// </summary>
		ISyncQueueHandle GetNext();
		int Count { get; }
		void Clear();
		object SyncLock { get; }
		void UpdateActionsForDirectoryRenamed(string oldRelativePath, string newRelativePath, Func<ISyncAction, bool> predicate);
	}
}
