/*
 * Gives a read-only view of a directory in which every child it hands out is wrapped again and
 * records this wrapper as its Parent. Files become AnalysisFileItem and subfolders become nested
 * AnalysisDirectoryItem, so walking descendants stays inside wrappers at every depth. Creating and
 * moving are refused with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telratro.Core.FileSystem;

namespace Telratro.Business
{
    internal class AnalysisDirectoryItem : AnalysisFileSystemEntry, IDirectoryItem
    {
        private readonly IDirectoryItem _item;

        public AnalysisDirectoryItem(IDirectoryItem item, IDirectoryItem parent) : base(item, parent)
        {
            _item = item;
        }

        public IEnumerable<IFileSystemEntry> GetChildren()
        {
            // The result is lazy: each enumeration asks the wrapped item for its children again
            // and builds fresh wrappers, so two passes do not yield the same instances.
            return _item.GetChildren().Select(CreateEntry);
        }

        public IEnumerable<IFileSystemEntry> GetDescendants()
        {
            // Each level is wrapped by its own folder, so every descendant has its real Parent.
            return GetChildren().SelectMany(child => new[] { child }.Concat(child is IDirectoryItem directory ? directory.GetDescendants() : Enumerable.Empty<IFileSystemEntry>()));
        }

        public void Create()
        {
            throw new NotSupportedException();
        }

        public bool MoveWithRollback(string newPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Files are tested before directories, and each wrapper gets this object as its parent.
        /// </summary>
        private IFileSystemEntry CreateEntry(IFileSystemEntry entry)
        {
            var file = entry as IFileItem;
            if (file != null)
                return new AnalysisFileItem(file, this);

            var directory = entry as IDirectoryItem;
            if (directory != null)
                return new AnalysisDirectoryItem(directory, this);

            // Reached for any entry that is neither IFileItem nor IDirectoryItem, which stops the
            // enumeration that asked for it.
            throw new InvalidOperationException("Unknown type of IFileSystemEntry");
        }
    }
}
