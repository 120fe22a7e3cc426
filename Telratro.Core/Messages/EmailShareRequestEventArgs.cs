using System;
using System.Collections.Generic;
using Telratro.Core.Business;

namespace Telratro.Core.Messages
{
	/// <summary>
	/// The user asked to share these items by e-mail.
	/// </summary>
	public class EmailShareRequestEventArgs : EventArgs
	{
		public EmailShareRequestEventArgs(IList<SyncItem> items)
		{
			Items = items;
		}

		public IList<SyncItem> Items { get; }
	}
}
