namespace Telratro.Core.Business.Configuration
{
	/// <summary>
	/// Test settings for update checks: when UseTestSettings is set, LatestVersion is offered
	/// from the local installer LatestVersionPath instead of asking the server.
	/// </summary>
	public class UpdateCheckSettings
	{
		public bool UseTestSettings { get; set; }

		/// <summary>
		/// Seconds before the first periodic check.
		/// </summary>
		public int? DelayBeforeCheck { get; set; }

		public string LatestVersion { get; set; }

		public string LatestVersionPath { get; set; }

		public bool HideOnFirstCheck { get; set; }

		public bool IsLatestVersionCritical { get; set; }

		/// <summary>
		/// Seconds a test download takes at least.
		/// </summary>
		public int? MinimumDownloadDuration { get; set; }
	}
}
