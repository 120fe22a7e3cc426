using System;
using System.Collections.Generic;
using Telratro.Core.Business;

namespace Telratro.Core.Communication
{
	/// <summary>
	/// Server folders changed; a handler that takes them in sets Handled.
	/// </summary>
	public class DirectoryChangedEventArgs : EventArgs
	{
		public DirectoryChangedEventArgs(IEnumerable<ServerDirectoryChange> changes)
		{
			Changes = changes;
		}

		public IEnumerable<ServerDirectoryChange> Changes { get; }

		public bool Handled { get; set; }
	}
}
