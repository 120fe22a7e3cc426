/*
 * Obtains shell icons for file types and for folders and caches them as frozen WPF images. The
 * public getters first check a cache: per-extension dictionaries for files and two static fields
 * for folders. On a hit they return a finished task; on a miss they run GetIcon through the
 * dispatcher service and store its result. GetIcon asks SHGetFileInfo for an icon by attributes
 * alone, converts the returned icon handle into a BitmapSource and destroys the handle. File icons
 * are keyed by extension, so files of the same type share one image.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pri.LongPath;
using Telratro.Utils;
using Telratro.Utils.Threading;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public static class IconManager
    {
        /// <summary>
        /// Keyed by the extension that Path.GetExtension returns, using the default case-sensitive
        /// comparer, so ".JPG" and ".jpg" are cached apart. A null result from GetIcon is stored
        /// too and returned on later hits.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ImageSource> _smallIcons =
            new ConcurrentDictionary<string, ImageSource>();

        private static readonly ConcurrentDictionary<string, ImageSource> _largeIcons =
            new ConcurrentDictionary<string, ImageSource>();

        /// <summary>
        /// Managed copy of the native shell file-info structure. The two strings are fixed-length
        /// inline buffers of 260 and 80 characters, so Marshal.SizeOf gives the size passed as
        /// cbFileInfo.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        // http://www.codeproject.com/Articles/2532/Obtaining-and-managing-file-and-folder-icons-using.aspx?fid=3000&df=90&mpp=25&noise=3&sort=Position&view=Quick&fr=26&select=1763067&fidx=94
        [DllImport("Shell32", SetLastError = true)]
        private static extern int SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            out SHFILEINFO psfi,
            uint cbFileInfo,
            uint flags);

        [DllImport("User32", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        // Attributes

        private const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
        private const uint FILE_ATTRIBUTE_HIDDEN = 0x00000002;
        private const uint FILE_ATTRIBUTE_SYSTEM = 0x00000004;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_ARCHIVE = 0x00000020;
        private const uint FILE_ATTRIBUTE_DEVICE = 0x00000040;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint FILE_ATTRIBUTE_TEMPORARY = 0x00000100;
        private const uint FILE_ATTRIBUTE_SPARSE_FILE = 0x00000200;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x00000400;
        private const uint FILE_ATTRIBUTE_COMPRESSED = 0x00000800;
        private const uint FILE_ATTRIBUTE_OFFLINE = 0x00001000;
        private const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000;
        private const uint FILE_ATTRIBUTE_ENCRYPTED = 0x00004000;

        private const uint FILE_ATTRIBUTE_VIRTUAL = 0x00010000;

        private const uint SHGFI_ICON = 0x000000100; // get icon
        private const uint SHGFI_DISPLAYNAME = 0x000000200; // get display name
        private const uint SHGFI_TYPENAME = 0x000000400; // get type name
        private const uint SHGFI_ATTRIBUTES = 0x000000800; // get attributes
        private const uint SHGFI_ICONLOCATION = 0x000001000; // get icon location
        private const uint SHGFI_EXETYPE = 0x000002000; // return exe type
        private const uint SHGFI_SYSICONINDEX = 0x000004000; // get system icon index
        private const uint SHGFI_LINKOVERLAY = 0x000008000; // put a link overlay on icon
        private const uint SHGFI_SELECTED = 0x000010000; // show icon in selected state
        private const uint SHGFI_ATTR_SPECIFIED = 0x000020000; // get only specified attributes
        private const uint SHGFI_LARGEICON = 0x000000000; // get large icon
        private const uint SHGFI_SMALLICON = 0x000000001; // get small icon
        private const uint SHGFI_OPENICON = 0x000000002; // get open icon
        private const uint SHGFI_SHELLICONSIZE = 0x000000004; // get shell size icon
        private const uint SHGFI_PIDL = 0x000000008; // pszPath is a pidl
        private const uint SHGFI_USEFILEATTRIBUTES = 0x000000010; // use passed dwFileAttribute


        /// <summary>
        /// Resolved once, when the class is first used, so the dispatcher service must already be
        /// registered by then.
        /// </summary>
        private static readonly IDispatcherService _dispatcherService = ServiceLocator.Instance.GetService<IDispatcherService>();

        /// <summary>
        /// Folder icons do not depend on a name, so each size needs only one cached image. A null
        /// result is not kept, so a failed lookup is tried again on the next call.
        /// </summary>
        private static ImageSource _smallDirectoryIcon;
        private static ImageSource _largeDirectoryIcon;

        public static Task<ImageSource> GetSmallFileIconAsync(string fileNameOrExtension)
        {
            return GetFileIcon(fileNameOrExtension, _smallIcons, SHGFI_SMALLICON);
        }

        public static Task<ImageSource> GetLargeFileIconAsync(string fileNameOrExtension)
        {
            return GetFileIcon(fileNameOrExtension, _largeIcons, SHGFI_LARGEICON);
        }

        public static Task<ImageSource> GetSmallDirectoryIconAsync()
        {
            if (_smallDirectoryIcon != null)
                return TaskHelper.FromResult(_smallDirectoryIcon);

            // The assignment inside the delegate both fills the cache field and becomes the task's
            // result.
            return _dispatcherService.BeginInvoke(() => _smallDirectoryIcon = GetIcon(null, SHGFI_SMALLICON, true));
        }

        public static Task<ImageSource> GetLargeDirectoryIconAsync()
        {
            if (_largeDirectoryIcon != null)
                return TaskHelper.FromResult(_largeDirectoryIcon);

            return _dispatcherService.BeginInvoke(() => _largeDirectoryIcon = GetIcon(null, SHGFI_LARGEICON, true));
        }

        private static Task<ImageSource> GetFileIcon(string fileNameOrExtension, IDictionary<string, ImageSource> dict, uint sizeFlag)
        {
            // A null or empty name returns a null task rather than a completed one.
            if (fileNameOrExtension.IsNullOrEmpty())
                return null;

            // Only the extension matters, so "report.txt" and "b.txt" both map to ".txt". A name
            // without an extension gives an empty key, which GetIcon replaces with a placeholder
            // name.
            string key = Path.GetExtension(fileNameOrExtension);

            ImageSource icon;
            if (dict.TryGetValue(key, out icon))
                return TaskHelper.FromResult(icon);

            // If two misses for the same key overlap, both run GetIcon and the later result
            // overwrites the entry.
            return _dispatcherService.BeginInvoke(() => dict[key] = GetIcon(key, sizeFlag, false));
        }

        private static ImageSource GetIcon(string extension, uint sizeFlag, bool isDirectory)
        {
            if (extension.IsNullOrEmpty())
                extension = "dummy";

            // With SHGFI_USEFILEATTRIBUTES the shell does not look for a real file. It picks the
            // icon from the name and the attribute given, so a placeholder name plus the directory
            // or normal attribute is enough.
            uint attributes = isDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
            uint flags = SHGFI_USEFILEATTRIBUTES | SHGFI_ICON | sizeFlag;

            SHFILEINFO info;
            var retVal = SHGetFileInfo(extension, attributes, out info, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), flags);
            // A zero return or a missing icon handle yields null, which callers pass on or cache
            // as a missing icon.
            if (retVal == 0 || info.hIcon == IntPtr.Zero)
                return null;

            try
            {
                // Freezing makes the bitmap read-only, so the static caches can share it and
                // threads other than the creating one can use it.
                var imageSource = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                imageSource.Freeze();

                return imageSource;
            }
            finally
            {
                // The finally block releases the native icon handle whether or not the conversion
                // throws.
                DestroyIcon(info.hIcon);
            }
        }
    }
}
