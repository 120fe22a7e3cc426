using System;

namespace Telratro.Core.Business
{
	/// <summary>
	/// Name, version and status of a program version, e.g. the one that ran before an update.
	/// </summary>
	public class AppIdentity
	{
		public string Name { get; set; }

		public Version Version { get; set; }

		public string Status { get; set; }
	}
}
