/*
 * Implements the shell drop-target side of an AutoPlay handler and writes or removes the registry
 * entries that route AutoPlay events to it. DragEnter and DragOver always offer a copy. Drop pulls
 * the file paths out of the COM data object and passes them to the subclass's HandleDrop. Register
 * and Unregister are static helpers for a subclass's COM registration functions, and both must
 * receive matching RegistrationInfo so that removal finds what registration wrote.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Telratro.ShellIntegration
{
	public abstract class AutoPlayHandlerBase : IDropTarget
	{
		/// <summary>
		/// Receives the dropped paths in drop-list order. It runs inside Drop's try block, so any
		/// exception it throws is traced and returned as S_FALSE.
		/// </summary>
		protected abstract void HandleDrop(IList<string> files);

		int IDropTarget.DragEnter(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, Point pt, ref DropEffect pdwEffect)
		{
			pdwEffect = DropEffect.Copy;
			return NativeMethods.S_OK;
		}

		int IDropTarget.DragOver(int grfKeyState, Point pt, ref DropEffect pdwEffect)
		{
			pdwEffect = DropEffect.Copy;
			return NativeMethods.S_OK;
		}

		int IDropTarget.DragLeave()
		{
			return NativeMethods.S_OK;
		}

		int IDropTarget.Drop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, Point pt, ref DropEffect pdwEffect)
		{
			try
			{
				var dataObject = new DataObject(pDataObj);
				// Without a file drop list, HandleDrop is not called and S_OK is still returned.
				if (dataObject.ContainsFileDropList())
				{
					var files = dataObject.GetFileDropList().Cast<string>().ToArray();
					HandleDrop(files);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine($"Error: {ex}");
				return NativeMethods.S_FALSE;
			}
			return NativeMethods.S_OK;
		}

		protected static void Register(RegistrationInfo info)
		{
			// Format "B" wraps the GUID in braces, and the uppercased result is written as every
			// CLSID value below.
			var guid = info.Guid.ToString("B").ToUpper();
			var type = info.Type.FullName;
			// Versioned ProgID, e.g. "Telratro.ShellIntegration.ImportMediaHandler.1" for Version
			// 1.
			using (var progIdKey = Registry.ClassesRoot.CreateSubKey($"{type}.{info.Version}"))
			{
				if (progIdKey != null)
				{
					progIdKey.SetValue("", info.HandlerDescription);

					using (var clsidKey = progIdKey.CreateSubKey("CLSID"))
					{
						if (clsidKey != null)
						{
							clsidKey.SetValue("", guid);
						}
					}
				}
			}

			// The version-independent ProgID repeats the description and CLSID, and its CurVer
			// value names the versioned key written above. InvokeProgID below refers to this key,
			// not the versioned one.
			using (var key = Registry.ClassesRoot.CreateSubKey(type))
			{
				if (key != null)
				{
					key.SetValue("", info.HandlerDescription);

					using (var clsidKey = key.CreateSubKey("CLSID"))
					{
						if (clsidKey != null)
						{
							clsidKey.SetValue("", guid);
						}
					}

					using (var curVerKey = key.CreateSubKey("CurVer"))
					{
						if (curVerKey != null)
						{
							curVerKey.SetValue("", $"{type}.{info.Version}");
						}
					}

					// The verb in this path must match the InvokeVerb value written under the
					// AutoPlay handler key below.
					using (var dropTargetKey = key.CreateSubKey($@"shell\{info.Verb}\DropTarget"))
					{
						if (dropTargetKey != null)
						{
							dropTargetKey.SetValue("CLSID", guid);
						}
					}
				}
			}

			// These keys sit under HKEY_LOCAL_MACHINE, so registration needs administrative
			// rights.
			using (var autoplayKey = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers"))
			{
				if (autoplayKey != null)
				{
					foreach (var eventName in info.EventNames)
					{
						using (var eventKey = autoplayKey.CreateSubKey($@"EventHandlers\{eventName}"))
						{
							if (eventKey != null)
							{
								eventKey.SetValue(info.HandlerName, "");
							}
						}
					}

					using (var handlersKey = autoplayKey.CreateSubKey("Handlers"))
					{
						if (handlersKey != null)
						{
							using (var handlerKey = handlersKey.CreateSubKey(info.HandlerName))
							{
								if (handlerKey != null)
								{
									handlerKey.SetValue("Action", info.ActionName);
									handlerKey.SetValue("InvokeProgID", type);
									handlerKey.SetValue("InvokeVerb", info.Verb);
									handlerKey.SetValue("Provider", info.ProviderName);

									if (!string.IsNullOrEmpty(info.Icon))
									{
										handlerKey.SetValue("DefaultIcon", info.Icon);
									}
								}
							}
						}
					}
				}
			}
		}

		protected static void Unregister(RegistrationInfo info)
		{
			var type = info.Type.FullName;
			// With false, DeleteSubKeyTree ignores a missing key, so this also works after a
			// partial registration. Deleting the type tree removes its CLSID, CurVer and
			// DropTarget subkeys too.
			Registry.ClassesRoot.DeleteSubKeyTree($"{type}.{info.Version}", false);
			Registry.ClassesRoot.DeleteSubKeyTree(type, false);

			var localMachine = Registry.LocalMachine;
			foreach (var eventName in info.EventNames)
			{
				var eventHandlerRegistryPath = $@"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\EventHandlers\{eventName}";
				using (var eventHandlerKey = localMachine.OpenSubKey(eventHandlerRegistryPath, true))
				{
					eventHandlerKey?.DeleteValue(info.HandlerName, false);
				}
			}

			const string handlerRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\Handlers";
			using (var handlersKey = localMachine.OpenSubKey(handlerRegistryPath, true))
			{
				handlersKey?.DeleteSubKeyTree(info.HandlerName, false);
			}
		}

		public class RegistrationInfo
		{
			public Type Type { get; set; }
			public Guid Guid { get; set; }
			public string HandlerName { get; set; }
			public string HandlerDescription { get; set; }
			public int Version { get; set; }
			public string ActionName { get; set; }
			public string ProviderName { get; set; }
			public string Verb { get; set; }
			public string Icon { get; set; }
			public string[] EventNames { get; set; }
		}
	}
}
