using System;
using System.Runtime.InteropServices;

namespace Telratro.ShellIntegration
{
	/// <summary>
	/// The shell's IShellExtInit: hands a context menu handler the selected items.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214E8-0000-0000-C000-000000000046")]
	public interface IShellExtInit
	{
		[PreserveSig]
		uint Initialize(IntPtr pidlFolder, System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, uint hKeyProgId);
	}
}
