using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// A sync operation completed and entered the operation history.
	/// </summary>
	public class SyncOperationCompleteEventArgs : EventArgs
	{
		public SyncOperationCompleteEventArgs(HistoryEntry entry)
		{
			Entry = entry;
		}

		public HistoryEntry Entry { get; }
	}
}
