using System;
using Telratro.IPC;

namespace Telratro.Core
{
	/// <summary>
	/// The desktop shell: running programs, the shell extension's requests (IPC), icons and the
	/// sync folder's look in the explorer, startup and AutoPlay registration.
	/// </summary>
	public interface IShellService
	{
		void Run(string fileName, string arguments = null, bool useShellExecute = true);

		void StartIpc();
		void StopIpc();
		event EventHandler<IpcRequestEventArgs> RequestReceived;

		void NotifyItemChanged(string fullPath);
		void NotifySettingsChanged();

		bool LaunchOnStartup { get; set; }
		/// <summary>
		/// Null when the user has not chosen yet.
		/// </summary>
		bool? AutoImportOnDeviceConnected { get; set; }
		string IconPath { get; set; }

		void CreateShortcutInFavorites(string target);
		void CustomizeSyncFolder(string path);
		void CustomizeAutoUploadFolder(string path);
		void CustomizeShareFolder(string path);
		string GetFolderIcon(string path);
		string GetFavoriteShortcutIcon();
	}
}
