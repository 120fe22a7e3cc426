using System.Collections.Generic;

namespace Telratro.Core
{
	/// <summary>
	/// The accounts that have used this machine, each with its own sync folder.
	/// </summary>
	public class ConnectionSettings
	{
		public List<MemberSetting> Members { get; set; }
	}
}
