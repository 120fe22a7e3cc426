namespace Telratro.Core
{
	/// <summary>
	/// Sync folder of one account on this machine; DirectoryEnable is false once the folder was
	/// given up for another one.
	/// </summary>
	public class MemberSetting
	{
		public long UserId { get; set; }

		public bool DirectoryEnable { get; set; }

		public string SyncPath { get; set; }
	}
}
