// Stand-in for Pri.LongPath.FileSystemInfo (the package is not served): the members the code calls,
// handed on to System.IO.FileSystemInfo. State is read afresh from the disk on every query.
using System;
using System.IO;

namespace Pri.LongPath
{
    public abstract class FileSystemInfo
    {
        private readonly System.IO.FileSystemInfo _info;

        protected FileSystemInfo(System.IO.FileSystemInfo info)
        {
            _info = info;
        }

        public string Name => _info.Name;

        public string FullName => _info.FullName;

        public string Extension => _info.Extension;

        public bool Exists => Fresh().Exists;

        public DateTime LastWriteTimeUtc
        {
            get => Fresh().LastWriteTimeUtc;
            set => Fresh().LastWriteTimeUtc = value;
        }

        public FileAttributes Attributes
        {
            get => Fresh().Attributes;
            set => Fresh().Attributes = value;
        }

        protected System.IO.FileSystemInfo Fresh()
        {
            _info.Refresh();
            return _info;
        }

        internal static FileSystemInfo Wrap(System.IO.FileSystemInfo info)
        {
            if (info is System.IO.FileInfo file)
            {
                return new FileInfo(file);
            }
            return new DirectoryInfo((System.IO.DirectoryInfo)info);
        }
    }
}
