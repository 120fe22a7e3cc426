using Telratro.Core.Business;

namespace Telratro.Core
{
	/// <summary>
	/// Checks for new versions (on demand and periodically once started), downloads and runs the
	/// installer.
	/// </summary>
	public interface IUpdateManager
	{
		void Start();
		bool IsDownloading { get; }
		/// <summary>
		/// The version that ran before the last update, or null.
		/// </summary>
		AppIdentity GetPreviousVersion();
		void ClearPreviousVersion();
		/// <summary>
		/// Null when no newer version exists.
		/// </summary>
		SoftwareUpdateInfo CheckUpdate();
		void DownloadAndInstallUpdate(string version);
	}
}
