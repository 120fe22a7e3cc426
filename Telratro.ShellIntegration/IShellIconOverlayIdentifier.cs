/*
 * Declares the shell's icon-overlay interface by its IID, in vtable order, returning raw HRESULTs;
 * GetOverlayInfo receives a raw buffer and its size in characters for the icon path.
 */
using System;
using System.Runtime.InteropServices;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// The shell's IShellIconOverlayIdentifier.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
	public interface IShellIconOverlayIdentifier
	{
		[PreserveSig]
		int IsMemberOf([MarshalAs(UnmanagedType.LPWStr)] string pwszPath, uint dwAttrib);

		[PreserveSig]
		int GetOverlayInfo(IntPtr pwszIconFile, int cchMax, out int pIndex, out uint pdwFlags);

		[PreserveSig]
		int GetPriority(out int pPriority);
	}
}
