using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// An item was deleted for the first time; deleted items go to the recycle bin.
	/// </summary>
	public class FirstDeletionEventArgs : EventArgs
	{
	}
}
