// Stand-in for Pri.LongPath.DirectoryInfo (the package is not served): the members the code calls,
// handed on to System.IO.DirectoryInfo; entries come back as the stand-in's FileInfo/DirectoryInfo.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pri.LongPath
{
    /// <summary>
    /// Wraps a System.IO.DirectoryInfo and passes paths to System.IO unchanged, so long paths get
    /// no Pri.LongPath handling of their own.
    /// </summary>
    public class DirectoryInfo : FileSystemInfo
    {
        private readonly System.IO.DirectoryInfo _directory;

        public DirectoryInfo(string path) : this(new System.IO.DirectoryInfo(path))
        {
        }

        internal DirectoryInfo(System.IO.DirectoryInfo directory) : base(directory)
        {
            _directory = directory;
        }

        public DirectoryInfo Parent => _directory.Parent == null ? null : new DirectoryInfo(_directory.Parent);

        public void Create() => _directory.Create();

        public void Delete(bool recursive) => _directory.Delete(recursive);

        public FileSystemInfo[] GetFileSystemInfos() => _directory.GetFileSystemInfos().Select(Wrap).ToArray();

        public IEnumerable<FileSystemInfo> EnumerateFileSystemInfos() => _directory.EnumerateFileSystemInfos().Select(Wrap);

        public IEnumerable<FileSystemInfo> EnumerateFileSystemInfos(string searchPattern, SearchOption searchOption) =>
            _directory.EnumerateFileSystemInfos(searchPattern, searchOption).Select(Wrap);
    }
}
