/*
 * Ties the application to the Windows shell and to per-user registry settings. The constructor
 * subscribes to the IPC server and loads overlay identifiers; StartIpc and StopIpc then control
 * that server, and its requests are passed on through RequestReceived. Other members notify
 * Explorer of changed items, broadcast a registered message when settings change, toggle the logon
 * Run entry and Autoplay handlers, and mark folders with a desktop.ini icon and tooltip. The three
 * folder icon indexes and the Favorites shortcut depend on whether IconPath is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Telratro.Core;
using Telratro.IPC;
using Telratro.Localization;
using Telratro.ShellIntegration;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.Utils.Threading;
using log4net;
using NativeMethods = Telratro.ShellIntegration.NativeMethods;
using Path = Pri.LongPath.Path;

namespace Telratro.Business
{
    [ExcludeFromCodeCoverage]
    public class ShellService : IShellService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (ShellService));

        /// <summary>
        /// Fallback icon file: the assembly that contains ShellLink, used whenever IconPath is
        /// null.
        /// </summary>
        private static readonly string DefaultIconPath = typeof (ShellLink).Assembly.Location;

        /// <summary>
        /// These four events are written and removed together; the getter reports true only when
        /// every one of them names the import handler.
        /// </summary>
        private static readonly string[] _autoplayEvents =
            new[] { "ShowPicturesOnArrival", "PlayVideoFilesOnArrival", "MixedContentOnArrival", "UnknownContentOnArrival" };

        /// <summary>
        /// Registered once per process from the constant name; every process that registers the
        /// same name gets the same id, so listeners can recognise the broadcast.
        /// </summary>
        private static readonly uint RefreshSettingsMessageId = NativeMethods.RegisterWindowMessage(RefreshSettingsMessage);

        private readonly bool _isPreVista;
        private readonly IpcServer _ipcServer;
        private const string RunRegKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AutoplayUserChosenKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\AutoplayHandlers\UserChosenExecuteHandlers";
        private const string ImportHandlerName = "TelratroMediaImport";
        private const string AdvancedStorageOptionsHandlerName = "MSUseAdvancedStorageOptions";
        private const string StorageOnArrivalEventName = "StorageOnArrival";
        private const string RefreshSettingsMessage = "Raltezo.Shell.Extension.RefreshMessage";

        public ShellService()
        {
            // Major version below 6 means an OS older than Vista; item notifications are skipped
            // there.
            _isPreVista = IsPreVista();

            _ipcServer = new IpcServer();
            _ipcServer.RequestReceived += IpcServerRequestReceived;
            _ipcServer.ListenerStopped += IpcServerListenerStopped;

            NativeMethods.SHLoadNonloadedIconOverlayIdentifiers();
        }

        private static bool IsPreVista()
        {
            return Environment.OSVersion.Version.Major < 6;
        }

        private static bool IsWin8OrLater()
        {
            // Version 6.2 and above, i.e. Windows 8 or later, where the extra StorageOnArrival
            // handler is consulted.
            return Environment.OSVersion.Version >= new Version(6, 2);
        }

        private static void IpcServerListenerStopped(object sender, EventArgs e)
        {
            ThreadHelper.PerformCleanup();
        }

        public void Run(string fileName,
                        string arguments = null,
                        bool useShellExecute = true)
        {
            // With UseShellExecute true the name may also be a document or URL, opened by its
            // associated program; arguments may be null.
            Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = useShellExecute });
        }

        public void StartIpc()
        {
            try
            {
                // Start failures are logged and swallowed, so the caller keeps running without
                // IPC.
                _ipcServer.Start();
            }
            catch (Exception exception)
            {
                _log.Error("Failed to start IPC server", exception);
            }
        }

        public void StopIpc()
        {
            _ipcServer.Stop();
        }

        public event EventHandler<IpcRequestEventArgs> RequestReceived;

        public void NotifyItemChanged(string fullPath)
        {
            if (_isPreVista)
                return;

            // Only notify if the user has not disabled overlays.
            if (Services.SettingsProvider.Settings.DisableOverlays)
                return;

            // UpdateItem with the path flag asks Explorer to refresh that one item, for example
            // its overlay icon.
            NativeMethods.SHChangeNotify(SHChangeNotifyEvents.UpdateItem, SHChangeNotifyFlags.PathW, fullPath, null);
        }

        public void NotifySettingsChanged()
        {
            // Posted, not sent, so this returns without waiting for any window to process the
            // refresh message.
            NativeMethods.BroadcastSystemMessage(BroadcastMessageFlags.BSF_POSTMESSAGE, IntPtr.Zero, RefreshSettingsMessageId, IntPtr.Zero, IntPtr.Zero);
        }

        public bool LaunchOnStartup
        {
            get
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RunRegKeyPath))
                {
                    // Only the presence of a value named after the product is checked,
                    // case-insensitively; the stored executable path is not compared.
                    return key != null && key.GetValueNames().Contains(SoftwareInfo.ProductName, StringComparer.CurrentCultureIgnoreCase);
                }
            }
            set
            {
                // Opened writable; the key is created only when enabling, so disabling with no Run
                // key present does nothing.
                var key = Registry.CurrentUser.OpenSubKey(RunRegKeyPath, true);

                if (key == null && value)
                    key = Registry.CurrentUser.CreateSubKey(RunRegKeyPath);

                if (key == null)
                    return;

                using (key)
                {
                    if (value)
                    {
                        key.SetValue(SoftwareInfo.ProductName, SoftwareInfo.ExecutablePath);
                    }
                    else
                    {
                        // false suppresses the exception when the value does not exist.
                        key.DeleteValue(SoftwareInfo.ProductName, false);
                    }
                }
            }
        }

        public bool? AutoImportOnDeviceConnected
        {
            // null means the Autoplay entries are in a mixed state.
            get { return GetAutoImportOnDeviceConnected(); }
            set
            {
                // Assigning null is ignored and leaves the registry untouched.
                if (value != null)
                    SetAutoImportOnDeviceConnected(value.Value);
            }
        }

        public string IconPath { get; set; }

        private int SyncFolderIconIndex
        {
            // With a custom IconPath the sync, auto-upload and share icons are indexes 1, 2 and 3
            // of that file; otherwise indexes 4, 5 and 6 of the default assembly.
            get { return string.IsNullOrEmpty(IconPath) ? 4 : 1; }
        }

        private int AutoUploadFolderIconIndex
        {
            get { return string.IsNullOrEmpty(IconPath) ? 5 : 2; }
        }

        private int ShareFolderIconIndex
        {
            get { return string.IsNullOrEmpty(IconPath) ? 6 : 3; }
        }

        public void CreateShortcutInFavorites(string target)
        {
            string favoriteShortcutPath = GetFavoriteShortcutPath();
            if (favoriteShortcutPath == null)
                return;

            var shellLink = new ShellLink { Target = target, IconPath = IconPath ?? DefaultIconPath, IconIndex = SyncFolderIconIndex };
            shellLink.Save(favoriteShortcutPath);
        }

        public void CustomizeSyncFolder(string path)
        {
            CustomizeFolder(path, SyncFolderIconIndex);
        }

        public string GetFolderIcon(string path)
        {
            var desktopIni = Path.Combine(path, "desktop.ini");
            // Returns the IconFile entry of the .ShellClassInfo section, or null when the folder
            // has no desktop.ini.
            if (Services.FileSystem.GetFile(desktopIni).Exists())
            {
                var file = new IniFile(desktopIni);
                return file[".ShellClassInfo", "IconFile"];
            }

            return null;
        }

        public string GetFavoriteShortcutIcon()
        {
            string favoriteShortcutPath = GetFavoriteShortcutPath();

            if (favoriteShortcutPath == null)
                return null;

            // null when the Favorites location is unknown or no shortcut has been created there
            // yet.
            if (Services.FileSystem.Exists(favoriteShortcutPath))
                return new ShellLink(favoriteShortcutPath).IconPath;

            return null;
        }

        public void CustomizeAutoUploadFolder(string path)
        {
            CustomizeFolder(path, AutoUploadFolderIconIndex);
        }

        public void CustomizeShareFolder(string path)
        {
            CustomizeFolder(path, ShareFolderIconIndex);
        }

        private static string GetFavoriteShortcutPath()
        {
            using (var shellFoldersKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders"))
            {
                if (shellFoldersKey == null)
                    return null;

                // The folder path comes from the value named by this GUID in the per-user Shell
                // Folders key; a missing key or value makes every Favorites operation a no-op.
                var favoritesKeyValue = (string)shellFoldersKey.GetValue("{BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968}");
                if (favoritesKeyValue == null)
                    return null;

                // The shortcut is named after the root folder, e.g. RootFolderName "Box" gives
                // "Box.lnk" inside that folder.
                return Path.Combine(favoritesKeyValue, SoftwareInfo.RootFolderName + ".lnk");
            }
        }

        private void CustomizeFolder(string path, int iconIndex)
        {
            // Marking the folder as a system folder makes Explorer honour its desktop.ini.
            NativeMethods.PathMakeSystemFolder(path);

            var desktopIni = Path.Combine(path, "desktop.ini");

            var file = Services.FileSystem.GetFile(desktopIni);
            // An existing desktop.ini is made writable first, because saving over a hidden or
            // system file fails.
            if (file.Exists())
            {
                // Remove hidden flags otherwise IniFile.Save fails
                file.Attributes = file.Attributes & ~(FileAttributes.Hidden | FileAttributes.System);
            }

            // Built from just these three keys rather than loaded from the existing file.
            var ini = new IniFile
            {
                [".ShellClassInfo", "IconFile"] = IconPath ?? DefaultIconPath,
                [".ShellClassInfo", "IconIndex"] = iconIndex.ToString(),
                [".ShellClassInfo", "InfoTip"] = LocalizedStrings.SyncFolderShellDescription.Format(new { SoftwareInfo.ProductName })
            };
            ini.Save(desktopIni);

            // Replaces all attributes so the file is hidden and system again, as Explorer expects
            // for desktop.ini.
            file.Attributes = FileAttributes.Hidden | FileAttributes.System;
        }

        private void IpcServerRequestReceived(object sender, IpcRequestEventArgs e)
        {
            OnRequestReceived(e);
        }

        protected void OnRequestReceived(IpcRequestEventArgs e)
        {
            // Copied to a local first so a handler removed between the null check and the call
            // cannot cause a null dereference.
            EventHandler<IpcRequestEventArgs> requestReceived = RequestReceived;

            if (requestReceived != null)
                requestReceived.Invoke(this, e);
        }

        private static void SetAutoImportOnDeviceConnected(bool value)
        {
            // Enabling writes the import handler as default for the four events, and on Windows 8
            // or later points StorageOnArrival at the advanced storage options handler. Disabling
            // undoes only entries that still name the import handler, so choices made for other
            // programs are kept.
            _log.Info(value ? "Setting app as default Autoplay handler" : "Removing app as default Autoplay handler");

            // CreateSubKey opens the key or creates it when absent.
            using (var parentKey = Registry.CurrentUser.CreateSubKey(AutoplayUserChosenKeyPath))
            {
                if (parentKey == null)
                    return;

                if (IsWin8OrLater())
                {
                    using (var key = parentKey.CreateSubKey(StorageOnArrivalEventName))
                    {
                        // When disabling, StorageOnArrival is rewritten only if it currently names
                        // the import handler.
                        if (key != null && (value || ImportHandlerName.Equals(key.GetValue(""))))
                        {
                            key.SetValue("", AdvancedStorageOptionsHandlerName);
                            _log.DebugFormat("Setting '{0}\\(Default)' to '{1}'", key.Name, AdvancedStorageOptionsHandlerName);
                        }
                    }
                }

                foreach (var autoplayEvent in _autoplayEvents)
                {
                    if (value)
                    {
                        using (var key = parentKey.CreateSubKey(autoplayEvent))
                        {
                            if (key != null)
                            {
                                key.SetValue("", ImportHandlerName);
                                _log.DebugFormat("Setting '{0}\\(Default)' to '{1}'", key.Name, ImportHandlerName);
                            }
                        }
                    }
                    else
                    {
                        bool shouldDeleteTree;
                        // The subkey is read and disposed before its tree is deleted, so no open
                        // handle remains on it.
                        using (var key = parentKey.CreateSubKey(autoplayEvent))
                        {
                            shouldDeleteTree = key != null && ImportHandlerName.Equals(key.GetValue(""));
                        }

                        if (shouldDeleteTree)
                        {
                            // false suppresses the exception when the subkey is already gone.
                            parentKey.DeleteSubKeyTree(autoplayEvent, false);
                            _log.DebugFormat("Deleting '{0}\\{1}'", parentKey.Name, autoplayEvent);
                        }
                    }
                }
            }
        }

        private static bool? GetAutoImportOnDeviceConnected()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(AutoplayUserChosenKeyPath))
            {
                // No Autoplay choices recorded at all counts as disabled.
                if (key == null)
                    return false;

                if (IsWin8OrLater())
                {
                    using (var subKey = key.OpenSubKey(StorageOnArrivalEventName))
                    {
                        if (subKey != null)
                        {
                            var value = (string)subKey.GetValue("");
                            // On Windows 8 or later, StorageOnArrival decides first: the import
                            // handler means enabled, and any value other than the advanced storage
                            // options handler (including no default value) means disabled.
                            if (value == ImportHandlerName)
                                return true;

                            if (value != AdvancedStorageOptionsHandlerName)
                                return false;
                        }
                    }
                }

                // Reached before Windows 8, when StorageOnArrival is absent, or when it names the
                // advanced storage options handler; then the four events decide.
                var results = new List<bool>();
                foreach (var autoplayEvent in _autoplayEvents)
                {
                    using (var subKey = key.OpenSubKey(autoplayEvent))
                    {
                        results.Add(subKey != null && ImportHandlerName.Equals(subKey.GetValue("")));
                    }
                }

                // Example: all four events name the import handler gives true, none gives false,
                // and two of four gives null.
                if (results.All(x => x))
                    return true;

                if (results.All(x => !x))
                    return false;

                return null;
            }
        }
    }
}
