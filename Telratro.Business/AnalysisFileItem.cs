/*
 * Wraps a file entry for analysis, with its parent folder passed in and its size taken once.
 * Content type is still read live, while reading, writing and replacing the file are refused with
 * NotSupportedException.
 */
using System;
using System.IO;
using Telratro.Core.FileSystem;

namespace Telratro.Business
{
    internal class AnalysisFileItem : AnalysisFileSystemEntry, IFileItem
    {
        private readonly IFileItem _item;
        private readonly long _size;

        public AnalysisFileItem(IFileItem item, IDirectoryItem parent) : base(item, parent)
        {
            _item = item;
            // Captured once at construction, so later size changes of the wrapped file do not show
            // through Size.
            _size = _item.Size;
        }

        public long Size
        {
            get { return _size; }
        }

        public string ContentType
        {
            get { return _item.ContentType; }
        }

        public Stream OpenRead()
        {
            throw new NotSupportedException();
        }

        public Stream OpenWrite()
        {
            throw new NotSupportedException();
        }

        public void ReplaceWith(IFileItem sourceFile)
        {
            throw new NotSupportedException();
        }
    }
}
