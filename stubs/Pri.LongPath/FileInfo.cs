// Stand-in for Pri.LongPath.FileInfo (the package is not served): the members the code calls, handed
// on to System.IO.FileInfo.
using System.IO;

namespace Pri.LongPath
{
    /// <summary>
    /// Wraps System.IO.FileInfo; paths pass unchanged, without Pri.LongPath's own handling of
    /// overlong paths.
    /// </summary>
    public class FileInfo : FileSystemInfo
    {
        private readonly System.IO.FileInfo _file;

        public FileInfo(string fileName) : this(new System.IO.FileInfo(fileName))
        {
        }

        internal FileInfo(System.IO.FileInfo file) : base(file)
        {
            _file = file;
        }

        public long Length
        {
            get
            {
                Fresh();
                return _file.Length;
            }
        }

        public DirectoryInfo Directory => new DirectoryInfo(_file.DirectoryName);

        public FileStream Open(FileMode mode, FileAccess access, FileShare share) => _file.Open(mode, access, share);

        public FileStream OpenWrite() => _file.OpenWrite();

        public void Delete() => _file.Delete();
    }
}
