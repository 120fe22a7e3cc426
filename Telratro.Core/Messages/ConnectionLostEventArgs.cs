using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The server cannot be reached any more.
	/// </summary>
	public class ConnectionLostEventArgs : EventArgs
	{
	}
}
