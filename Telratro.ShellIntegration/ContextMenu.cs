/*
 * Adds a product-named submenu to the Explorer context menu for files and folders, with share and
 * add commands that the IPC server enables for the selection. The shell calls Initialize with the
 * selection, then QueryContextMenu, which reads ConfigurationManager.Settings, builds the submenu
 * and keeps its items in _menuItems. InvokeCommand later runs the chosen item's click handler,
 * which sends the selected paths as an IPC request. The submenu handle is kept per instance, while
 * the menu bitmap is cached statically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Telratro.IPC;
using Telratro.IPC.Messages;

namespace Telratro.ShellIntegration
{
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("F8902837-E298-4CB2-983F-68175F068074")]
	public class ContextMenu : IShellExtInit, IContextMenu
	{
		private readonly List<string> _selectedItems = new List<string>();

		private string _productName;
		private MenuItem[] _menuItems;
		private IntPtr _popupMenuHandle;

		private static string _iconPath;
		private static IntPtr _bitmap;

		[ComRegisterFunction]
		static void Register(Type t)
		{
			string menuText = string.Format("{0} Shell Extension", typeof(ContextMenu));
			ShellExtReg.RegisterShellExtContextMenuHandler(t.GUID, "Directory", menuText);
			ShellExtReg.RegisterShellExtContextMenuHandler(t.GUID, "*", menuText);
		}

		[ComUnregisterFunction]
		static void Unregister(Type t)
		{
			ShellExtReg.UnregisterShellExtContextMenuHandler(t.GUID, "Directory");
			ShellExtReg.UnregisterShellExtContextMenuHandler(t.GUID, "*");
		}

		public uint Initialize(IntPtr pidlFolder, System.Runtime.InteropServices.ComTypes.IDataObject lpdobj, uint hKeyProgId)
		{
			try
			{
				var dataObject = new DataObject(lpdobj);
				// Clearing first keeps paths from an earlier Initialize call on the same instance
				// out of the list.
				_selectedItems.Clear();
				foreach (string path in dataObject.GetFileDropList())
				{
					_selectedItems.Add(path);
				}
				return NativeMethods.S_OK;
			}
			catch (Exception ex)
			{
				return (uint)Marshal.GetHRForException(ex);
			}
		}

		public int QueryContextMenu(IntPtr hmenu, uint indexMenu, uint idCmdFirst, uint idCmdLast, ContextMenuOptions uFlags)
		{
			try
			{
				// Drops any submenu left from an earlier call so its handle is not leaked.
				DestroyMenuHandle();

				var settings = ConfigurationManager.Settings;
				// Returning -1 adds nothing when settings haven't been received, no sync folder is
				// set, or no command is available.
				if (settings == null) { return -1; }

				// Lets the process named in the settings take the foreground for windows it opens
				// in response to a command.
				NativeMethods.AllowSetForegroundWindow(settings.ProcessId);

				if (string.IsNullOrEmpty(settings.SyncFolder)) { return -1; }

				_productName = settings.ProductName;

				_menuItems = GetMenuItems().ToArray();
				if (_menuItems.Length == 0) { return -1; }

				var subMenu = NativeMethods.CreatePopupMenu();

				// Command ids run upward from idCmdFirst: first the items, then the parent item,
				// then the separator. With three items and idCmdFirst 100, the items get 100–102,
				// the parent 103 and the separator 104. menuCommandId ends at 105, and the method
				// returns 105 − 100 + 1 = 6.
				uint menuCommandId = idCmdFirst;
				foreach (var item in _menuItems)
				{
					if (item.IsSeparator)
					{
						NativeMethods.InsertMenu(subMenu, item.Id, MenuFlags.MF_SEPARATOR | MenuFlags.MF_BYPOSITION, menuCommandId++, string.Empty);
					}
					else
					{
						NativeMethods.InsertMenu(subMenu, item.Id, MenuFlags.MF_BYPOSITION, menuCommandId++, item.Text);
					}
				}

				var menuInfo = new MENUITEMINFO();
				menuInfo.cbSize = (uint)Marshal.SizeOf(typeof(MENUITEMINFO));
				menuInfo.fMask = MIIM.MIIM_STATE | MIIM.MIIM_ID | MIIM.MIIM_SUBMENU | MIIM.MIIM_STRING | MIIM.MIIM_BITMAP | MIIM.MIIM_FTYPE;
				menuInfo.hSubMenu = subMenu;
				menuInfo.fType = MFT.MFT_STRING;
				menuInfo.wID = menuCommandId++;
				menuInfo.dwTypeData = _productName;
				menuInfo.fState = MFS.MFS_ENABLED;
				menuInfo.hbmpItem = GetBitmap(settings.IconPath);
				NativeMethods.InsertMenuItem(hmenu, indexMenu, true, ref menuInfo);

				// Because it is inserted at the same position after the parent item, the separator
				// ends up directly above it.
				NativeMethods.InsertMenu(hmenu, indexMenu, MenuFlags.MF_SEPARATOR | MenuFlags.MF_BYPOSITION, menuCommandId++, string.Empty);

				_popupMenuHandle = subMenu;

				return (int)(menuCommandId - idCmdFirst) + 1;
			}
			catch (Exception ex)
			{
				return Marshal.GetHRForException(ex);
			}
		}

		private static IntPtr GetBitmap(string iconPath)
		{
			// Shared by all instances: the bitmap is rebuilt only when the icon path changes, and
			// the previous GDI bitmap is deleted first.
			if (iconPath != _iconPath)
			{
				if (_bitmap != IntPtr.Zero)
				{
					NativeMethods.DeleteObject(_bitmap);
					_bitmap = IntPtr.Zero;
				}

				// If extraction fails, the cast yields null and GetShellImageFromBitmap returns
				// IntPtr.Zero. That zero is still cached for this path.
				var iconImage = (System.Drawing.Bitmap)IconExtractor.Extract(iconPath, 0, false);
				_bitmap = ImageHelper.GetShellImageFromBitmap(iconImage);
				iconImage?.Dispose();

				_iconPath = iconPath;
			}

			return _bitmap;
		}

		/// <summary>
		/// A lazy sequence, evaluated by the ToArray call in QueryContextMenu. Ids start at 1 and
		/// count only the included items, in the fixed order link, email, add.
		/// </summary>
		private IEnumerable<MenuItem> GetMenuItems()
		{
			uint id = 0;

			var availableMenuItems = GetAvailableMenuItems();

			if (availableMenuItems.HasFlag(AvailableMenuItems.ShowShareLinkButton))
			{
				var item = new MenuItem(true, null, Properties.Resources.GetAccessLinkMenuCaption, ++id);
				item.Click += ShareByLinkClick;
				yield return item;
			}

			if (availableMenuItems.HasFlag(AvailableMenuItems.ShowShareByEmailButton))
			{
				var item = new MenuItem(true, null, Properties.Resources.ShareByEmailMenuCaption, ++id);
				item.Click += EmailShareClick;
				yield return item;
			}

			if (availableMenuItems.HasFlag(AvailableMenuItems.ShowAddItemsButton))
			{
				string caption = string.Format(
					_selectedItems.Count > 1 ? Properties.Resources.AddItemsCaptionFormat : Properties.Resources.AddItemCaptionFormat,
					_productName);
				var item = new MenuItem(true, null, caption, ++id);
				item.Click += AddItemsClick;
				yield return item;
			}
		}

		private AvailableMenuItems GetAvailableMenuItems()
		{
			// If the request fails, no item is available and QueryContextMenu returns -1.
			if (IpcClient.Instance.TrySendRequest(new AvailableMenuItemsRequest(_selectedItems.ToArray()), out AvailableMenuItemsResponse? response))
			{
				return response.AvailableMenuItems;
			}
			return AvailableMenuItems.None;
		}

		private void AddItemsClick(object? sender, EventArgs e)
		{
			try
			{
				string[] paths = _selectedItems.ToArray();
				if (paths.Length == 0) { return; }

				var request = new AddItemsRequest(paths);
				if (IpcClient.Instance.TrySendRequest(request, out AddItemsResponse? response))
				{
					// Only a received response with Success false is shown; a failed request ends
					// silently.
					if (!response.Success)
					{
						MessageBox.Show(response.ErrorText, _productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), _productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ShareByLinkClick(object? sender, EventArgs e)
		{
			try
			{
				// Nothing is sent for an empty selection, and the response to a sent request is
				// ignored.
				if (_selectedItems.FirstOrDefault() == null) { return; }

				var request = new LinkShareRequest(_selectedItems);
				IpcClient.Instance.TrySendRequest<LinkShareRequest, LinkShareResponse>(request, out var _);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), _productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void EmailShareClick(object? sender, EventArgs e)
		{
			try
			{
				var request = new EmailShareRequest(_selectedItems);
				IpcClient.Instance.TrySendRequest<EmailShareRequest, EmailShareResponse>(request, out var _);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), _productName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public uint InvokeCommand(ref CommandInfo lpici)
		{
			try
			{
				// lpVerb is read as an offset from idCmdFirst and used directly as an index into
				// _menuItems, which is in insertion order. A null _menuItems or an out-of-range
				// index throws, and the exception is returned as its HRESULT.
				int menuId = lpici.lpVerb.ToInt32();
				_menuItems[menuId].PerformClick();
				return NativeMethods.S_OK;
			}
			catch (Exception ex)
			{
				return (uint)Marshal.GetHRForException(ex);
			}
		}

		public uint GetCommandString(int idCmd, CommandStringOptions uFlags, IntPtr pwReserved, byte[] pszName, uint cchMax)
		{
			// Returns S_OK without writing anything into pszName.
			return NativeMethods.S_OK;
		}

		~ContextMenu()
		{
			DestroyMenuHandle();
		}

		private void DestroyMenuHandle()
		{
			IntPtr menuHandle = _popupMenuHandle;
			if (menuHandle != IntPtr.Zero)
			{
				NativeMethods.DestroyMenu(menuHandle);
			}
			// Resetting to zero makes a repeated call, such as the finalizer after
			// QueryContextMenu, a no-op.
			_popupMenuHandle = IntPtr.Zero;
		}
	}
}
