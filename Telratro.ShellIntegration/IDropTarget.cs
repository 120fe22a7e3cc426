/*
 * Declares the COM drop-target interface by its fixed IID, along with the drop-effect flags its
 * methods pass by reference. With InterfaceIsIUnknown the declaration order is the vtable order,
 * and PreserveSig hands back each HRESULT as an int instead of throwing.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// The COM IDropTarget, through which AutoPlay hands over the items.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("00000122-0000-0000-C000-000000000046")]
	public interface IDropTarget
	{
		[PreserveSig]
		int DragEnter(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, Point pt, ref DropEffect pdwEffect);

		[PreserveSig]
		int DragOver(int grfKeyState, Point pt, ref DropEffect pdwEffect);

		[PreserveSig]
		int DragLeave();

		[PreserveSig]
		int Drop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, Point pt, ref DropEffect pdwEffect);
	}

	[Flags]
	public enum DropEffect : uint
	{
		None = 0,
		Copy = 1
	}
}
