namespace Telratro.Core.Business
{
	/// <summary>
	/// A newer version that can be installed; ForceUpdate marks it mandatory.
	/// </summary>
	public class SoftwareUpdateInfo
	{
		public string Version { get; set; }

		public bool ForceUpdate { get; set; }
	}
}
