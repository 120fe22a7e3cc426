using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// Text telling the user about changes that came from the server.
	/// </summary>
	public class ServerChangeNotificationEventArgs : EventArgs
	{
		public ServerChangeNotificationEventArgs(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}
}
