using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The sync's status; while synchronizing, also the number of actions left, the one being run
	/// and its progress.
	/// </summary>
	public class SyncProgressEventArgs : EventArgs
	{
		public SyncProgressEventArgs(SyncStatus status)
			: this(status, 0, null)
		{
		}

		public SyncProgressEventArgs(SyncStatus status, int pendingTransfers, string currentTransfer)
		{
			Status = status;
			PendingTransfers = pendingTransfers;
			CurrentTransfer = currentTransfer;
			TransferProgress = new TransferProgress();
		}

		public SyncStatus Status { get; }

		public int PendingTransfers { get; }

		/// <summary>
		/// Description of the action being run, or null.
		/// </summary>
		public string CurrentTransfer { get; }

		public TransferProgress TransferProgress { get; }
	}
}
