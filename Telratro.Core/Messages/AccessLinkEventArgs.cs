using System;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// A link to shared items was made; Name names the items, Url is null when no link was made.
	/// </summary>
	public class AccessLinkEventArgs : EventArgs
	{
		public AccessLinkEventArgs(string name, string url)
		{
			Name = name;
			Url = url;
		}

		public string Name { get; }

		public string Url { get; }
	}
}
