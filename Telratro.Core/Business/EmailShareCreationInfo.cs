using System.Collections.Generic;

namespace Telratro.Core.Business
{
	/// <summary>
	/// A share of items sent by e-mail. IsWritable shares a folder the recipients may write to;
	/// IsSecured protects the share with Password; Notify asks for a message when files are added.
	/// </summary>
	public class EmailShareCreationInfo
	{
		public string Title { get; set; }

		public string Body { get; set; }

		public IList<ShareRecipient> Recipients { get; set; }

		public IList<long> ItemIds { get; set; }

		public bool IsSecured { get; set; }

		public string Password { get; set; }

		public bool IsWritable { get; set; }

		public bool Notify { get; set; }
	}
}
