using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// Asks the user for the sync folder; the handler sets SyncFolderPath and Handled.
	/// </summary>
	public class SyncFolderChoiceEventArgs : EventArgs
	{
		public bool Handled { get; set; }

		public string SyncFolderPath { get; set; }
	}
}
