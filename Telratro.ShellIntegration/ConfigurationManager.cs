/*
 * Keeps the last settings the IPC server returned. The static constructor fetches them once and
 * then listens for a named broadcast that triggers another fetch. A failed request leaves the
 * previous value, which stays null until one succeeds.
 */
using Telratro.IPC;
using Telratro.IPC.Messages;

namespace Telratro.ShellIntegration
{
	internal static class ConfigurationManager
	{
		private const string ShellBroadcastMessageName = "Raltezo.Shell.Extension.RefreshMessage";
		private static MessageListener? _listener;
		private static SettingsResponse? _settings;

		static ConfigurationManager()
		{
			Refresh();
			RegisterRefreshMessage();
		}

		private static void RegisterRefreshMessage()
		{
			_listener = MessageListener.Create(ShellBroadcastMessageName);
			_listener.Received += (sender, e) => Refresh();
		}

		public static SettingsResponse? Settings => _settings;

		public static void Refresh()
		{
			if (IpcClient.Instance.TrySendRequest(new SettingsRequest(), out SettingsResponse? response))
			{
				_settings = response;
			}
		}
	}
}
