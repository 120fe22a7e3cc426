/*
 * Win32 functions for menus, icons, message broadcasts and shell notifications, plus the two
 * HRESULT success codes. After an import marked SetLastError returns false or zero, a caller can
 * read the failure code with Marshal.GetLastWin32Error. W entry points declared with ExactSpelling
 * bind the UTF-16 variant directly.
 */
using System;
using System.Runtime.InteropServices;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// The Windows functions the extension and the app's shell service call, declared as Windows exports
	/// them.
	/// </summary>
	public static class NativeMethods
	{
		/// <summary>
		/// Both are success HRESULTs; S_FALSE reports a negative answer rather than an error.
		/// </summary>
		public const int S_OK = 0;
		public const int S_FALSE = 1;

		[DllImport("user32", SetLastError = true)]
		public static extern bool AllowSetForegroundWindow(int dwProcessId);

		[DllImport("user32", SetLastError = true)]
		public static extern IntPtr CreatePopupMenu();

		[DllImport("user32", EntryPoint = "InsertMenuW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		public static extern bool InsertMenu(IntPtr hMenu, uint uPosition, MenuFlags uFlags, uint uIDNewItem, string lpNewItem);

		[DllImport("user32", EntryPoint = "InsertMenuItemW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		public static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, bool fByPosition, ref MENUITEMINFO lpmii);

		[DllImport("user32", SetLastError = true)]
		public static extern bool DestroyMenu(IntPtr hMenu);

		[DllImport("gdi32")]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Returns the number of icons extracted; every non-zero handle written to the out
		/// parameters has to be released with DestroyIcon.
		/// </summary>
		[DllImport("shell32", EntryPoint = "ExtractIconExW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern uint ExtractIconEx(string lpszFile, int nIconIndex, out IntPtr phiconLarge, out IntPtr phiconSmall, uint nIcons);

		[DllImport("user32", SetLastError = true)]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// Every process that registers the same string gets the same message number, in the range
		/// 0xC000 to 0xFFFF; zero means failure.
		/// </summary>
		[DllImport("user32", EntryPoint = "RegisterWindowMessageW", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		public static extern uint RegisterWindowMessage(string lpString);

		/// <summary>
		/// lpInfo points to the recipient flags, which the call reads and may update.
		/// </summary>
		[DllImport("user32", EntryPoint = "BroadcastSystemMessageW", ExactSpelling = true, SetLastError = true)]
		public static extern int BroadcastSystemMessage(BroadcastMessageFlags flags, IntPtr lpInfo, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("shell32", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern void SHChangeNotify(SHChangeNotifyEvents wEventId, SHChangeNotifyFlags uFlags, string dwItem1, string dwItem2);

		[DllImport("shell32", ExactSpelling = true)]
		public static extern int SHLoadNonloadedIconOverlayIdentifiers();

		[DllImport("shell32", EntryPoint = "PathMakeSystemFolderW", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern bool PathMakeSystemFolder(string pszPath);
	}
}
