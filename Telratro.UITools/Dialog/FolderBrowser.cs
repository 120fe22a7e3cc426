/*
 * Runs the shell's folder picker. ShowDialog resolves RootFolder to a root PIDL, fills BROWSEINFO
 * from the properties, blocks in SHBrowseForFolder and converts the chosen PIDL to a path.
 * BROWSEINFO has no fields for Title and InitialPath, so OnBrowseEvent applies them once the
 * dialog reports it is initialised. The finally frees all three native allocations.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Telratro.UITools.Dialog
{
    /// <summary>
    /// The Windows shell's folder picker (SHBrowseForFolder), opened under <see cref="RootFolder"/>
    /// with <see cref="InitialPath"/> selected.
    /// </summary>
    public class FolderBrowser
    {
        private const int MAX_PATH = 260;
        private const uint BIF_RETURNONLYFSDIRS = 0x0001;
        private const uint BIF_EDITBOX = 0x0010;
        private const uint BIF_NEWDIALOGSTYLE = 0x0040;
        private const uint BIF_NONEWFOLDERBUTTON = 0x0200;
        private const int BFFM_INITIALIZED = 1;
        /// <summary>
        /// WM_USER 0x400 plus 103 gives 0x467.
        /// </summary>
        private const int BFFM_SETSELECTIONW = 0x0400 + 103;

        private delegate int BrowseCallbackProc(IntPtr hwnd, int msg, IntPtr lParam, IntPtr data);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            /// <summary>
            /// Receives the chosen item's display name and must point at room for MAX_PATH
            /// characters.
            /// </summary>
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHBrowseForFolder(ref BROWSEINFO bi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwnd, int csidl, out IntPtr pidl);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetWindowText(IntPtr hwnd, string text);

        public FolderBrowser()
        {
            RootFolder = Environment.SpecialFolder.Desktop;
            ShowNewFolderButton = true;
        }

        public Environment.SpecialFolder RootFolder { get; set; }

        /// <summary>
        /// The window's title; the system's own when null.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The text shown above the folder tree.
        /// </summary>
        public string Caption { get; set; }

        public string InitialPath { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool ShowEditBox { get; set; }

        /// <summary>
        /// Written only when ShowDialog returns true; a cancel or a choice outside the file system
        /// leaves the earlier value.
        /// </summary>
        public string SelectedPath { get; private set; }

        /// <summary>
        /// True when a folder of the file system was chosen (then in <see cref="SelectedPath"/>),
        /// false when the user cancelled.
        /// </summary>
        public bool? ShowDialog(IntPtr ownerHwnd)
        {
            // ShowDialog never returns null: every path gives true or false, or it throws when
            // RootFolder cannot be resolved to a PIDL.
            IntPtr root;
            // Environment.SpecialFolder's values are the shell's CSIDL numbers.
            Marshal.ThrowExceptionForHR(SHGetSpecialFolderLocation(ownerHwnd, (int)RootFolder, out root));
            // Room for MAX_PATH UTF-16 characters, 260 × 2 = 520 bytes, taken from the COM task
            // allocator.
            var displayName = Marshal.AllocCoTaskMem(MAX_PATH * sizeof(char));
            // Stays zero until the dialog returns a PIDL; FreeCoTaskMem does nothing for
            // IntPtr.Zero, so the finally needs no check after a cancel or an exception.
            IntPtr pidl = IntPtr.Zero;
            try
            {
                // Example: with ShowEditBox true and ShowNewFolderButton false the flags are
                // 0x0001 | 0x0040 | 0x0010 | 0x0200 = 0x0251.
                var info = new BROWSEINFO
                {
                    hwndOwner = ownerHwnd,
                    pidlRoot = root,
                    pszDisplayName = displayName,
                    lpszTitle = Caption,
                    ulFlags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE
                              | (ShowEditBox ? BIF_EDITBOX : 0)
                              | (ShowNewFolderButton ? 0 : BIF_NONEWFOLDERBUTTON),
                    lpfn = OnBrowseEvent
                };
                pidl = SHBrowseForFolder(ref info);
                if (pidl == IntPtr.Zero)
                {
                    return false;
                }

                var path = new StringBuilder(MAX_PATH);
                // Fails for a choice that has no file-system path, and ShowDialog then reports
                // false just as it does for a cancel.
                if (!SHGetPathFromIDList(pidl, path))
                {
                    return false;
                }
                SelectedPath = path.ToString();
                return true;
            }
            finally
            {
                // The shell's PIDLs come from the COM task allocator, so FreeCoTaskMem releases
                // them the same way as displayName.
                Marshal.FreeCoTaskMem(pidl);
                Marshal.FreeCoTaskMem(displayName);
                Marshal.FreeCoTaskMem(root);
            }
        }

        private int OnBrowseEvent(IntPtr hwnd, int msg, IntPtr lParam, IntPtr data)
        {
            // Only BFFM_INITIALIZED is handled; every other notification gets the zero the
            // callback returns.
            if (msg == BFFM_INITIALIZED)
            {
                if (!string.IsNullOrEmpty(Title))
                {
                    SetWindowText(hwnd, Title);
                }
                if (!string.IsNullOrEmpty(InitialPath))
                {
                    // A wParam of 1 (TRUE) marks lParam as a path string instead of a PIDL.
                    SendMessage(hwnd, BFFM_SETSELECTIONW, new IntPtr(1), InitialPath);
                }
            }
            return 0;
        }
    }
}
