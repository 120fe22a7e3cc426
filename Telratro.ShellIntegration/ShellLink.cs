/*
 * Reads and writes .lnk shortcut files through the shell's COM ShellLink object, keeping only the
 * target path, the icon file and the icon index. The path constructor and Save each create their
 * own COM object, reach it through IShellLinkW and IPersistFile, and release it in finally, so no
 * COM object is held between calls. Save writes whatever the three properties hold at that moment.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// A shortcut (.lnk) file, read and written through the shell's ShellLink object.
	/// </summary>
	public class ShellLink
	{
		private const int MAX_PATH = 260;

		public ShellLink()
		{
		}

		/// <summary>
		/// Reads the shortcut at path.
		/// </summary>
		public ShellLink(string path)
		{
			var link = (IShellLinkW)new ShellLinkObject();
			try
			{
				((IPersistFile)link).Load(path, 0);
				var buffer = new StringBuilder(MAX_PATH);
				// No find-data pointer is passed; the call fills buffer with at most
				// buffer.Capacity characters of the target path.
				link.GetPath(buffer, buffer.Capacity, IntPtr.Zero, 0);
				Target = buffer.ToString();
				// Clear empties the text but keeps the 260-character capacity, so the same buffer
				// is reused for the icon path.
				buffer.Clear();
				link.GetIconLocation(buffer, buffer.Capacity, out int iconIndex);
				IconPath = buffer.ToString();
				IconIndex = iconIndex;
			}
			finally
			{
				// Drops the runtime wrapper's reference at once rather than at garbage collection,
				// even when Load or a getter has thrown.
				Marshal.ReleaseComObject(link);
			}
		}

		public string Target { get; set; }

		public string IconPath { get; set; }

		public int IconIndex { get; set; }

		public void Save(string path)
		{
			var link = (IShellLinkW)new ShellLinkObject();
			try
			{
				link.SetPath(Target);
				link.SetIconLocation(IconPath, IconIndex);
				((IPersistFile)link).Save(path, true);
			}
			finally
			{
				Marshal.ReleaseComObject(link);
			}
		}

		/// <summary>
		/// Calling new on this ComImport class runs CoCreateInstance with the CLSID above and
		/// yields the shell's link object.
		/// </summary>
		[ComImport]
		[Guid("00021401-0000-0000-C000-000000000046")]
		private class ShellLinkObject
		{
		}

		/// <summary>
		/// The shell's IShellLinkW, with every method up to SetPath in vtable order.
		/// </summary>
		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("000214F9-0000-0000-C000-000000000046")]
		private interface IShellLinkW
		{
			/// <summary>
			/// None of these methods uses PreserveSig, so a failing HRESULT from any of them
			/// surfaces as an exception.
			/// </summary>
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
			void GetIDList(out IntPtr ppidl);
			void SetIDList(IntPtr pidl);
			void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
			void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
			void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
			void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
			void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
			void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
			void GetHotkey(out short pwHotkey);
			void SetHotkey(short wHotkey);
			void GetShowCmd(out int piShowCmd);
			void SetShowCmd(int iShowCmd);
			void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
			void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
			void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
			void Resolve(IntPtr hwnd, uint fFlags);
			void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
		}
	}
}
