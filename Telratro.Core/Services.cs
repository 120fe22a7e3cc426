using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Core.Data;
using Telratro.Core.FileSystem;
using Telratro.Utils;

namespace Telratro.Core
{
	/// <summary>
	/// Static access to the services for the non-UI layers. Every property reads the one registry,
	/// <see cref="ServiceLocator"/>, that the UI reads too, so both see the same instances.
	/// </summary>
	public static class Services
	{
		public static ISettingsProvider SettingsProvider => ServiceLocator.Instance.GetService<ISettingsProvider>();

		public static IFileSystem FileSystem => ServiceLocator.Instance.GetService<IFileSystem>();

		public static IDatabaseFactory DbFactory => ServiceLocator.Instance.GetService<IDatabaseFactory>();

		public static ISyncQueueManager QueueManager => ServiceLocator.Instance.GetService<ISyncQueueManager>();

		public static ISyncClient SyncClient => ServiceLocator.Instance.GetService<ISyncClient>();

		public static IShellService Shell => ServiceLocator.Instance.GetService<IShellService>();

		/// <summary>
		/// Hides the System namespace inside this class; callers reach it qualified
		/// (Core.Services.System).
		/// </summary>
		public static ISystemService System => ServiceLocator.Instance.GetService<ISystemService>();

		public static ISyncService SyncService => ServiceLocator.Instance.GetService<ISyncService>();

		public static IFileImportManager FileImportManager => ServiceLocator.Instance.GetService<IFileImportManager>();

		public static IGuidProvider GuidProvider => ServiceLocator.Instance.GetService<IGuidProvider>();

		public static IQueryStringParser QueryStringParser => ServiceLocator.Instance.GetService<IQueryStringParser>();

		public static IOAuthUIHandler OAuthUIHandler => ServiceLocator.Instance.GetService<IOAuthUIHandler>();

		public static IOAuthAuthorizationProvider OAuthAuthorizationProvider => ServiceLocator.Instance.GetService<IOAuthAuthorizationProvider>();
	}
}
