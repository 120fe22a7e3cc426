/*
 * Groups the sync store's repositories behind one disposable object that raises Disposed and
 * offers Reset for the whole store.
 */
using System;

namespace Telratro.Core.Data
{
	public interface ISyncDatabase : IDisposable
	{
		IItemRepository Items { get; }
		INotificationRepository Notifications { get; }
		IUnsyncedItemRepository UnsyncedItems { get; }
		IHistoryEntryRepository OperationHistory { get; }
        IServerDirectoryChangeRepository ServerDirectoryChanges { get; }
		ISyncInfoRepository SyncInfo { get; }
        ICrmNotificationRepository CrmNotifications { get; }

		event EventHandler Disposed;

		void Reset();
	}
}
