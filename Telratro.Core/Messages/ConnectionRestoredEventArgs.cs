using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The server can be reached again.
	/// </summary>
	public class ConnectionRestoredEventArgs : EventArgs
	{
	}
}
