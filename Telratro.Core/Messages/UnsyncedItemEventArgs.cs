using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// An item could not be synced (Item), or the unsynced items changed (Item null). IsNew is set
	/// when the failure is new, so the user is alerted.
	/// </summary>
	public class UnsyncedItemEventArgs : EventArgs
	{
		public UnsyncedItemEventArgs(UnsyncedItem item, bool isNew)
		{
			Item = item;
			IsNew = isNew;
		}

		public UnsyncedItem Item { get; }

		public bool IsNew { get; }
	}
}
