/*
 * Event data that carries a StorageInfo, set by the constructor and read-only afterwards.
 */
using System;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	public class StorageChangedEventArgs : EventArgs
	{
		public StorageChangedEventArgs(StorageInfo storage)
		{
			Storage = storage;
		}

		public StorageInfo Storage { get; }
	}
}
