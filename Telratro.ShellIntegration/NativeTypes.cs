/*
 * Win32 flag enums and the MENUITEMINFO layout for the menu and shell calls; each enum declares
 * only a few Windows values, with their native numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace Telratro.ShellIntegration
{
	[Flags]
	public enum MenuFlags : uint
	{
		MF_BYPOSITION = 0x00000400,
		MF_SEPARATOR = 0x00000800
	}

	[Flags]
	public enum MIIM : uint
	{
		MIIM_STATE = 0x00000001,
		MIIM_ID = 0x00000002,
		MIIM_SUBMENU = 0x00000004,
		MIIM_STRING = 0x00000040,
		MIIM_BITMAP = 0x00000080,
		MIIM_FTYPE = 0x00000100
	}

	/// <summary>
	/// MFT_STRING and MFS_ENABLED are zero, so they set no bits and only name the default.
	/// </summary>
	public enum MFT : uint
	{
		MFT_STRING = 0x00000000
	}

	public enum MFS : uint
	{
		MFS_ENABLED = 0x00000000
	}

	/// <summary>
	/// The fields must keep the native order and sizes, and cbSize must hold Marshal.SizeOf of the
	/// struct; dwTypeData marshals as a pointer to UTF-16 text.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct MENUITEMINFO
	{
		public uint cbSize;
		public MIIM fMask;
		public MFT fType;
		public MFS fState;
		public uint wID;
		public IntPtr hSubMenu;
		public IntPtr hbmpChecked;
		public IntPtr hbmpUnchecked;
		public IntPtr dwItemData;
		public string dwTypeData;
		public uint cch;
		public IntPtr hbmpItem;
	}

	/// <summary>
	/// SHCNE_* events of SHChangeNotify.
	/// </summary>
	public enum SHChangeNotifyEvents : int
	{
		UpdateItem = 0x00002000
	}

	/// <summary>
	/// SHCNF_* flags of SHChangeNotify: PathW means both items are UTF-16 paths.
	/// </summary>
	[Flags]
	public enum SHChangeNotifyFlags : uint
	{
		PathW = 0x0005
	}

	[Flags]
	public enum BroadcastMessageFlags : uint
	{
		BSF_POSTMESSAGE = 0x00000010
	}
}
