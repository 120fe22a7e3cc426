/*
 * Wraps three Windows calls: shell32 SHFileOperation, used here only to delete one path into the
 * recycle bin, and kernel32 ReplaceFile and GetLongPathName. Failures become .NET exceptions in
 * two ways. Nonzero shell results go through RaiseException, which picks an exception type and
 * message per code. Failed kernel32 calls turn the thread's last Win32 error into an HRESULT for
 * Marshal.ThrowExceptionForHR.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.IO;

namespace Telratro.FileSystem
{
    internal static class Interop
    {
        /// <summary>
        /// Bit values for the WORD-sized fFlags field of SHFILEOPSTRUCT, hence the ushort base
        /// type; SendToRecycleBin combines Silent, NoConfirmation and AllowUndo.
        /// </summary>
        [Flags]
        private enum FileOperationFlags : ushort
        {
            /// <summary>Do not show a dialog during the process</summary>
            Silent = 0x0004,
            /// <summary>Do not ask the user to confirm selection</summary>
            NoConfirmation = 0x0010, // Don't prompt the user.
            /// <summary>Delete the file to the recycle bin.  (Required flag to send a file to the bin</summary>
            AllowUndo = 0x0040,
            MultiDestFiles = 0x0001,
            ConfirmMouse = 0x0002,
            RenameOnCollision = 0x0008,
            WantMappingHandle = 0x0020,
            FilesOnly = 0x0080, // Operate only on files (no wildcards).
            SimpleProgress = 0x0100, // Means don't show names of files.
            NoConfirmMkDir = 0x0200, // Don't confirm making any needed dirs.
            NoErrorUI = 0x0400, // Don't put up error UI.
            NoCopySecurityAttribs = 0x0800, // Don't copy security attributes.
            NoRecursion = 0x1000, // Don't recurse into directories.
            NoConnectedElements = 0x2000, // Don't operate on connected file elements.
            WantNukeWarning = 0x4000, // During delete operation, warn if nuking instead of recycling (partially overrides FOF_NOCONFIRMATION).
            NoRecurseReparse = 0x8000, // Treat reparse points as objects, not containers.
        }
        /// <summary>
        /// Passed as dwReplaceFlags; the wrapper below always passes None.
        /// </summary>
        [Flags]
        private enum ReplaceFileFlags : uint
        {
            None = 0,
            WriteThrough = 0x00000001,
            IgnoreMergeErrors = 0x00000002,
            IgnoreAclErrors = 0x00000004,
        }
        /// <summary>
        /// Values for the wFunc field; Delete is the one used in this class.
        /// </summary>
        private enum FileOperationType : uint
        {
            Move = 0x0001,
            Copy = 0x0002,
            Delete = 0x0003,
            Rename = 0x0004,
        }
        /// <summary>
        /// Sequential layout with Unicode strings mirrors the native struct field by field, so the
        /// order and types of these fields must match it exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FileOperationType wFunc;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pTo;
            public FileOperationFlags fFlags;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL rather than a 1-byte bool, keeping later field
            /// offsets right.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// SetLastError lets GetHRForLastWin32Error read the error this call set, provided no other
        /// marshalled call runs in between.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool ReplaceFile(string lpReplacedFileName, string lpReplacementFileName, string lpBackupFileName, ReplaceFileFlags dwReplaceFlags, IntPtr lpExclude, IntPtr lpReserved);

        [DllImport("kernel32", SetLastError=true, CharSet=CharSet.Auto)]
        public static extern int GetLongPathName(String lpszShortPath, StringBuilder lpszLongPath, int cchBuffer);

        /// <summary>
        /// hwnd is left as IntPtr.Zero, so no owner window is given; with Silent and NoConfirmation
        /// the delete shows no progress or confirmation dialog, and AllowUndo sends the item to the
        /// recycle bin instead of removing it.
        /// </summary>
        public static void SendToRecycleBin(string path)
        {
            var shf = new SHFILEOPSTRUCT
            {
                wFunc = FileOperationType.Delete,
                pFrom = path + '\0',
                fFlags = FileOperationFlags.Silent |
                         FileOperationFlags.NoConfirmation |
                         FileOperationFlags.AllowUndo
            };

            int ret = SHFileOperation(ref shf);

            // Any nonzero result is turned into an exception; a zero result returns normally.
            if (ret != 0)
            {
                RaiseException(ret, path);
            }
        }

        /// <summary>
        /// A null backupFileName is marshalled as a null pointer; lpExclude and lpReserved are
        /// always passed as zero.
        /// </summary>
        public static void ReplaceFile(string replacedFileName, string replacementFileName, string backupFileName)
        {
            if (!ReplaceFile(replacedFileName, replacementFileName, backupFileName, ReplaceFileFlags.None, IntPtr.Zero, IntPtr.Zero))
            {
                // Note: This will fail if some other process (e.g. a virus scanner) has the file
                // open with FileShare.None.
                Marshal.ThrowExceptionForHR(GetHRForLastWin32Error());
            }
        }

        public static string GetLongPathName(string fileName)
        {
            // 260 characters is only the first guess at the buffer size.
            const int MAX_PATH = 260;
            var buffer = new StringBuilder(MAX_PATH);

            // A return above the capacity is the size needed, terminator included, and the call
            // is made again with a buffer of that size.
            int length = GetLongPathName(fileName, buffer, buffer.Capacity);
            // Example: with capacity 260 and a long path of 300 characters, the first call returns
            // 301, capacity becomes 301, and the second call fills the buffer and returns 300.
            if (length > buffer.Capacity)
            {
                buffer.Capacity = length;
                length = GetLongPathName(fileName, buffer, buffer.Capacity);
            }

            // Zero from whichever call ran last means failure, and the last error is read straight
            // after it so nothing overwrites it.
            if (length == 0)
            {
                Marshal.ThrowExceptionForHR(GetHRForLastWin32Error());
            }

            return buffer.ToString();
        }

        /// <summary>
        /// The HRESULT of the last Win32 error, as Marshal.GetHRForLastWin32Error gives it; Mono
        /// does not implement that one.
        /// </summary>
        private static int GetHRForLastWin32Error()
        {
            // Example: error 5 becomes 0x80070005. Zero or a negative value is returned unchanged;
            // since ThrowExceptionForHR throws only for negative HRESULTs, a zero last error
            // produces no exception.
            var error = Marshal.GetLastWin32Error();
            // The low 16 bits of the error are OR-ed under 0x8007, the failure prefix for Win32
            // codes; unchecked is needed because the result exceeds int.MaxValue before the cast.
            return error <= 0 ? error : unchecked((int)(0x80070000 | (uint)(error & 0xFFFF)));
        }

        private static void RaiseException(int result, string path)
        {
            // Codes 2 and 3 become FileNotFoundException and DirectoryNotFoundException naming the
            // path. 1223 becomes OperationCanceledException. Other listed codes get a
            // Win32Exception with a fixed message, and anything else a Win32Exception built from
            // the code itself. Every branch throws, so the method never returns.
            switch (result)
            {
                case 2:
                    throw new FileNotFoundException(string.Format("Could not find file '{0}'", path));
                case 3:
                    throw new DirectoryNotFoundException(string.Format("Could not find a part of the path '{0}'", path));
                case 113:
                    throw new Win32Exception("The source and destination files are the same file.");
                case 114:
                    throw new Win32Exception("Multiple file paths were specified in the source buffer, but only one destination file path.");
                case 115:
                    throw new Win32Exception("Rename operation was specified but the destination path is a different directory. Use the move operation instead.");
                case 116:
                    throw new Win32Exception("The source is a root directory, which cannot be moved or renamed.");
                case 117:
                    throw new Win32Exception("The operation was canceled by the user, or silently canceled if the appropriate flags were supplied to SHFileOperation.");
                case 118:
                    throw new Win32Exception("The destination is a subtree of the source.");
                case 120:
                    throw new Win32Exception("Security settings denied access to the source.");
                case 121:
                    throw new Win32Exception("The source or destination path exceeded or would exceed MAX_PATH.");
                case 122:
                    throw new Win32Exception("The operation involved multiple destination paths, which can fail in the case of a move operation.");
                case 124:
                    throw new Win32Exception("The path in the source or destination or both was invalid.");
                case 125:
                    throw new Win32Exception("The source and destination have the same parent folder.");
                case 126:
                    throw new Win32Exception("The destination path is an existing file.");
                case 128:
                    throw new Win32Exception("The destination path is an existing folder.");
                case 129:
                    throw new Win32Exception("The name of the file exceeds MAX_PATH.");
                case 130:
                    throw new Win32Exception("The destination is a read-only CD-ROM, possibly unformatted.");
                case 131:
                    throw new Win32Exception("The destination is a read-only DVD, possibly unformatted.");
                case 132:
                    throw new Win32Exception("The destination is a writable CD-ROM, possibly unformatted.");
                case 133:
                    throw new Win32Exception("The file involved in the operation is too large for the destination media or file system.");
                case 134:
                    throw new Win32Exception("The source is a read-only CD-ROM, possibly unformatted.");
                case 135:
                    throw new Win32Exception("The source is a read-only DVD, possibly unformatted.");
                case 136:
                    throw new Win32Exception("The source is a writable CD-ROM, possibly unformatted.");
                case 183:
                    throw new Win32Exception("MAX_PATH was exceeded during the operation.");
                case 1026:
                    throw new Win32Exception("An unknown error occurred. This is typically due to an invalid path in the source or destination. This error does not occur on Windows Vista and later.");
                case 1223:
                    // The Win32Exception supplies the system's message for the code and is kept as
                    // the inner exception, so the native error code stays reachable from the
                    // cancellation.
                    var win32 = new Win32Exception(result);
                    throw new OperationCanceledException(win32.Message, win32);
                case 65536:
                    throw new Win32Exception("An unspecified error occurred on the destination.");
                case 65652:
                    throw new Win32Exception("Destination is a root directory and cannot be renamed.");
                default:
                    // An unlisted code becomes the exception's NativeErrorCode, and its message is
                    // the system's text for that code.
                    throw new Win32Exception(result);
            }
        }
    }
}
