using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Telratro.IPC;
using Telratro.IPC.Messages;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// Base for the overlay icons: an item gets the overlay when the app reports the subclass's Status
	/// for it. Register and Unregister write the overlay's entry for Explorer.
	/// </summary>
	public abstract class OverlayIconBase : IShellIconOverlayIdentifier
	{
		private const int E_FAIL = unchecked((int)0x80004005);
		private const uint ISIOI_ICONFILE = 0x1;
		private const uint ISIOI_ICONINDEX = 0x2;
		private const string OverlayIdentifiersKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

		protected abstract ShellItemStatus Status { get; }

		public int IsMemberOf(string pwszPath, uint dwAttrib)
		{
			// Without an answer from the app no overlay is shown.
			if (IpcClient.Instance.TrySendRequest(new ItemStatusRequest(pwszPath), out ItemStatusResponse? response)
				&& response.Status == Status)
			{
				return NativeMethods.S_OK;
			}
			return NativeMethods.S_FALSE;
		}

		/// <summary>
		/// The icon is taken from this assembly, at index 0.
		/// </summary>
		public int GetOverlayInfo(IntPtr pwszIconFile, int cchMax, out int pIndex, out uint pdwFlags)
		{
			pIndex = 0;
			pdwFlags = ISIOI_ICONFILE | ISIOI_ICONINDEX;
			char[] iconFile = (typeof(OverlayIconBase).Assembly.Location + "\0").ToCharArray();
			// The buffer holds cchMax characters, the terminating null included.
			if (iconFile.Length > cchMax) { return E_FAIL; }
			Marshal.Copy(iconFile, 0, pwszIconFile, iconFile.Length);
			return NativeMethods.S_OK;
		}

		public int GetPriority(out int pPriority)
		{
			pPriority = 0;
			return NativeMethods.S_OK;
		}

		/// <summary>
		/// Explorer orders overlays by the key name, so the name decides which overlays it loads.
		/// </summary>
		protected static void Register(Type t, string name)
		{
			using (var key = Registry.LocalMachine.CreateSubKey($@"{OverlayIdentifiersKeyPath}\{name}"))
			{
				key?.SetValue("", t.GUID.ToString("B").ToUpper());
			}
		}

		protected static void Unregister(Type t, string name)
		{
			Registry.LocalMachine.DeleteSubKeyTree($@"{OverlayIdentifiersKeyPath}\{name}", false);
		}
	}
}
