using System;
using System.Runtime.InteropServices;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// The shell's IContextMenu.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214E4-0000-0000-C000-000000000046")]
	public interface IContextMenu
	{
		[PreserveSig]
		int QueryContextMenu(IntPtr hmenu, uint iMenu, uint idCmdFirst, uint idCmdLast, ContextMenuOptions uFlags);

		[PreserveSig]
		uint InvokeCommand(ref CommandInfo pici);

		[PreserveSig]
		uint GetCommandString(int idCmd, CommandStringOptions uFlags, IntPtr pReserved, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] pszName, uint cchMax);
	}

	/// <summary>
	/// The CMF_* flags Explorer passes to QueryContextMenu; none is read here.
	/// </summary>
	[Flags]
	public enum ContextMenuOptions : uint
	{
	}

	/// <summary>
	/// The GCS_* flags Explorer passes to GetCommandString; none is read here.
	/// </summary>
	[Flags]
	public enum CommandStringOptions : uint
	{
	}

	/// <summary>
	/// CMINVOKECOMMANDINFO. lpVerb holds the command's offset when its high word is zero.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CommandInfo
	{
		public uint cbSize;
		public uint fMask;
		public IntPtr hwnd;
		public IntPtr lpVerb;
		public IntPtr lpParameters;
		public IntPtr lpDirectory;
		public int nShow;
		public uint dwHotKey;
		public IntPtr hIcon;
	}
}
