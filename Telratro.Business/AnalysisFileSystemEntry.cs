/*
 * Copies a source entry's name, path, existence, modification time, attributes, flag values and
 * access result into readonly fields, and answers every IFileSystemEntry read from those copies.
 * The class is abstract, so a derived type passes in the entry and the parent it should report. No
 * member reads from or writes to the disk after the constructor returns.
 */
using System;
using System.IO;
using Telratro.Core.FileSystem;


namespace Telratro.Business
{
    /// <summary>
    /// Read-only snapshot of another entry, taken once at construction so later analysis never
    /// touches the disk again.
    /// </summary>
    abstract class AnalysisFileSystemEntry : IFileSystemEntry 
    {
        /// <summary>
        /// Comes from the constructor argument, not from item.Parent, so the reported parent can be
        /// a different object from the source's own parent.
        /// </summary>
        private readonly IDirectoryItem _parent;
        private readonly string _name;
        private readonly string _path;
        private readonly bool _exists;
        private readonly DateTime _modificationDateUtc;
        private readonly FileAttributes _attributes;
        /// <summary>
        /// Kept as the source reported them rather than derived from _attributes, so these flags
        /// and the attribute mask are each returned exactly as captured.
        /// </summary>
        private readonly bool _isSystem;
        private readonly bool _isHidden;
        private readonly bool _isReparsePoint;
        private readonly bool _isAccessDenied;

        /// <summary>
        /// Every value, including Exists and IsAccessDenied, is captured here; later changes on
        /// disk are not reflected.
        /// </summary>
        protected AnalysisFileSystemEntry(IFileSystemEntry item, IDirectoryItem parent)
        {
            _parent = parent;
            _name = item.Name;
            _path = item.Path;
            // Exists and IsAccessDenied are methods on the source, so each is called once here and
            // its result reused by the methods below.
            _exists = item.Exists();
            _modificationDateUtc = item.ModificationDateUtc;
            _attributes = item.Attributes;
            _isSystem = item.IsSystem;
            _isHidden = item.IsHidden;
            _isReparsePoint = item.IsReparsePoint;
            _isAccessDenied = item.IsAccessDenied();
        }

        #region IFileSystemEntry Members

        public string Name
        {
            get { return _name; }
        }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Mutating members throw because a snapshot has no live file behind it.
        /// </summary>
        public void Delete(bool recycle = false)
        {
            throw new NotSupportedException();
        }

        public bool Exists()
        {
            return _exists;
        }

        public IDirectoryItem Parent
        {
            get { return _parent; }
        }

        public DateTime ModificationDateUtc
        {
            get { return _modificationDateUtc; }
            set { throw new NotSupportedException(); }
        }

        public FileAttributes Attributes
        {
            get { return _attributes; }
            // Because this setter throws, code that clears ReadOnly before deleting, as
            // DeleteLocalAction does, fails on a snapshot before Delete is even reached.
            set { throw new NotSupportedException(); }
        }

        public bool IsSystem
        {
            get { return _isSystem; }
            set { throw new NotSupportedException(); }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { throw new NotSupportedException(); }
        }

        public bool IsReparsePoint
        {
            get { return _isReparsePoint; }
        }

        public void MoveTo(string newPath)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(string destination, bool showUI = false)
        {
            throw new NotSupportedException();
        }

        public bool IsAccessDenied()
        {
            return _isAccessDenied;
        }

        #endregion
    }
}
