/*
 * Registering and unregistering build the same HKCR key path from the file type and the handler's
 * CLSID, so unregistering removes exactly the key that registering created.
 */
using System;
using Microsoft.Win32;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// Writes a context menu handler's entry under a file type ("*", "Directory", ...) in HKCR.
	/// </summary>
	public static class ShellExtReg
	{
		public static void RegisterShellExtContextMenuHandler(Guid clsid, string fileType, string friendlyName)
		{
			using (var key = Registry.ClassesRoot.CreateSubKey(GetHandlerKeyPath(clsid, fileType)))
			{
				key?.SetValue("", friendlyName);
			}
		}

		public static void UnregisterShellExtContextMenuHandler(Guid clsid, string fileType)
		{
			// Passing false means a missing key raises no error, so unregistering twice does
			// nothing.
			Registry.ClassesRoot.DeleteSubKeyTree(GetHandlerKeyPath(clsid, fileType), false);
		}

		private static string GetHandlerKeyPath(Guid clsid, string fileType)
		{
			// The CLSID is written braced and upper-case, e.g.
			// Directory\shellex\ContextMenuHandlers\{CLSID} for "Directory".
			return $@"{fileType}\shellex\ContextMenuHandlers\{clsid.ToString("B").ToUpper()}";
		}
	}
}
