/*
 * Wraps one long-path-capable directory as an IDirectoryItem: names, attributes, timestamps, copy,
 * move, delete and enumeration all pass straight to the wrapped DirectoryInfo or to helper calls.
 * Every entry it returns (parent, children, descendants, move targets) goes through Intercept
 * first. MoveWithRollback moves a whole tree in two phases: one FileMoveOperation per entry is
 * executed and pushed onto a stack. On the first failure all pushed operations are rolled back in
 * reverse; otherwise all are committed in reverse to remove the sources. An operation needs
 * Execute first, then Rollback or a single Commit, and no Rollback after Commit.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using Telratro.Core.FileSystem;
using Telratro.Utils.Collections;
using Telratro.Utils.IO;
using Telratro.Utils.Text;

#endregion

namespace Telratro.FileSystem
{
	public class DirectoryItem : IDirectoryItem
	{
		#region Fields

		/// <summary>
		/// Every member reads or changes this one DirectoryInfo; both constructors set it and
		/// nothing replaces it afterwards.
		/// </summary>
		private readonly Pri.LongPath.DirectoryInfo _directory;

		#endregion

		#region .ctor

		public DirectoryItem(string path)
		{
			_directory = new Pri.LongPath.DirectoryInfo(path);
		}

		public DirectoryItem(Pri.LongPath.DirectoryInfo directory)
		{
			_directory = directory;
		}

		#endregion

		#region IFileSystemEntry implementation

		public string Name => _directory.Name;

		public string Path => _directory.FullName;

		/// <summary>
		/// With recycle false the directory and everything inside it are removed by a recursive
		/// delete; with recycle true the path is handed to Interop.SendToRecycleBin instead.
		/// </summary>
		public void Delete(bool recycle = false)
		{
			if (recycle)
			{
				Interop.SendToRecycleBin(Path);
			}
			else
			{
				_directory.Delete(true);
			}
		}

		public bool Exists()
		{
			return _directory.Exists;
		}

		#endregion

		#region IDirectoryItem implementation

		public IDirectoryItem Parent
		{
			get
			{
				var parent = _directory.Parent;
				// Null when the directory is a root, which has no parent.
				return parent != null ? new DirectoryItem(parent).Intercept() : null;
			}
		}

		public DateTime ModificationDateUtc
		{
			get => _directory.LastWriteTimeUtc;
			set => _directory.LastWriteTimeUtc = value;
		}

		public FileAttributes Attributes
		{
			get => _directory.Attributes;
			set => _directory.Attributes = value;
		}

		public bool IsSystem
		{
			get => _directory.Attributes.HasFlag(FileAttributes.System);
			// Only the System bit is toggled; all other attributes keep their current values.
			set
			{
				if (value)
				{
					_directory.Attributes |= FileAttributes.System; // Add system flag
				}
				else
				{
					_directory.Attributes &= ~FileAttributes.System; // Remove system flag
				}
			}
		}

		public bool IsHidden
		{
			get => _directory.Attributes.HasFlag(FileAttributes.Hidden);
			set
			{
				if (value)
				{
					_directory.Attributes |= FileAttributes.Hidden; // Add hidden flag
				}
				else
				{
					_directory.Attributes &= ~FileAttributes.Hidden; // Remove hidden flag
				}
			}
		}

		public bool IsReparsePoint => _directory.Attributes.HasFlag(FileAttributes.ReparsePoint);

		public void MoveTo(string newPath)
		{
			// _directory is not updated here, so Path and Exists on this instance keep describing
			// the old location.
			Pri.LongPath.Directory.Move(Path, newPath);
		}

		public void CopyTo(string destination, bool showUI)
		{
			if (showUI)
			{
				// Shows the shell progress and conflict dialogs; if the user cancels, an exception
				// is thrown instead of returning quietly.
				Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(Path, destination, UIOption.AllDialogs, UICancelOption.ThrowException);
			}
			else
			{
				// The true argument overwrites files that already exist at the destination.
				Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(Path, destination, true);
			}
		}

		/// <summary>
		/// Returns true only for UnauthorizedAccessException; a missing directory or any other
		/// failure counts as not denied.
		/// </summary>
		public bool IsAccessDenied()
		{
			try
			{
				// The enumeration is needed to demand the desired access rights
				_directory.GetFileSystemInfos();
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return true;
			}
			catch (Exception) // anything else
			{
				return false;
			}
		}

		public IEnumerable<IFileSystemEntry> GetChildren()
		{
			// Select is deferred, so CreateEntry wraps each child only as the caller enumerates,
			// and enumeration errors surface at that point.
			return _directory.EnumerateFileSystemInfos().Select(CreateEntry);
		}

		public IEnumerable<IFileSystemEntry> GetDescendants()
		{
			// The '*' pattern with AllDirectories matches every name at every level below this
			// directory.
			return _directory.EnumerateFileSystemInfos("*", System.IO.SearchOption.AllDirectories).Select(CreateEntry);
		}

		public void Create()
		{
			_directory.Create();
		}

		#endregion

		#region Helper methods

		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(DirectoryItem));

		/// <summary>
		/// Returns true when the move itself succeeded but at least one source could not be removed
		/// during commit, and false when every commit went through; a failure while executing is
		/// rethrown after the rollback.
		/// </summary>
		public bool MoveWithRollback(string newPath)
		{
			_log.DebugFormat("Starting MoveWithRollback from '{0}' to '{1}'", Path, newPath);

			var operations = new Stack<FileMoveOperation>();
			// Copy mode is chosen when the roots differ: moving C:\a to D:\b compares C:\ with
			// D:\, so files are copied and the sources are deleted at commit, while C:\a to C:\c
			// uses plain moves.
			var copy = !PathHelper.IsSamePathAs(PathHelper.GetPathRoot(newPath), PathHelper.GetPathRoot(Path));
			try
			{
				// This directory is placed ahead of its descendants, so its own destination folder
				// is handled first.
				foreach (var item in GetDescendants().PrependCollection(this))
				{
					// For example, moving C:\a to D:\b, the entry C:\a\sub\x.txt has the relative
					// path sub\x.txt and its target becomes D:\b\sub\x.txt.
					var relativePath = PathHelper.GetRelativePath(item.Path, Path);
					var destination = System.IO.Path.Combine(newPath, relativePath);
					// The target is the same kind of entry as the source, which decides whether
					// Execute creates a folder or transfers a file.
					var to = (item is IDirectoryItem) ? (IFileSystemEntry)new DirectoryItem(destination).Intercept() : new FileItem(destination).Intercept();
					var op = new FileMoveOperation(item, to, copy);
					op.Execute();
					// Pushed only after Execute succeeds, so the entry that failed is not on the
					// stack and is not rolled back.
					operations.Push(op);
				}
			}
			catch (Exception ex)
			{
				_log.Error($"Error during MoveWithRollback from '{Path}' to '{newPath}'; rolling back", ex);
				// Popping undoes the newest operation first, so files are restored before the
				// folders created for them are deleted; a failed rollback is logged and the
				// remaining ones still run.
				foreach (var op in operations.PopAll())
				{
					try
					{
						op.Rollback();
					}
					catch (Exception ex2)
					{
						_log.Error($"Error rolling back operation '{op}'", ex2);
					}
				}
				// Rethrows the original exception, so the caller sees why the move failed.
				throw;
			}
			_log.Debug("MoveWithRollback executed successfully; committing");

			var haveError = false;
			// Commits in reverse as well, so sources inside a folder are removed before the folder
			// itself; an error is logged and the remaining commits still run.
			foreach (var op in operations.PopAll())
			{
				try
				{
					op.Commit();
				}
				catch (Exception ex)
				{
					haveError = true;
					_log.Error($"Error committing operation '{op}'", ex);
				}
			}
			
			return haveError;
		}

		/// <summary>
		/// Maps each enumerated entry to the matching wrapper; a FileSystemInfo that is neither a
		/// file nor a directory throws.
		/// </summary>
		private static IFileSystemEntry CreateEntry(Pri.LongPath.FileSystemInfo info)
		{
			if (info is Pri.LongPath.FileInfo fileInfo)
			{
				return new FileItem(fileInfo).Intercept();
			}
			if (info is Pri.LongPath.DirectoryInfo directoryInfo)
			{
				return new DirectoryItem(directoryInfo).Intercept();
			}
			throw new InvalidOperationException("Unknown type of FileSystemInfo");
		}

		#endregion

		#region FileMoveOperation

		/// <summary>
		/// Carries out one entry of a tree move and records what it did, so that Rollback undoes
		/// exactly that and Commit removes the source.
		/// </summary>
		private class FileMoveOperation
		{
			private readonly IFileSystemEntry _from;
			private readonly IFileSystemEntry _to;
			private readonly bool _copy;
			/// <summary>
			/// Set only when Execute created the folder; a folder that already existed is left in
			/// place by Rollback.
			/// </summary>
			private bool _createdDir;
			/// <summary>
			/// Set when a plain move failed and Execute fell back to copying, so Rollback and
			/// Commit then treat the file as copied.
			/// </summary>
			private bool _copied;
			/// <summary>
			/// Once this is set, Rollback and Commit both refuse to run.
			/// </summary>
			private bool _committed;

			public FileMoveOperation(IFileSystemEntry from, IFileSystemEntry to, bool copy)
			{
				_from = from;
				_to = to;
				_copy = copy;
			}

			public void Execute()
			{
				if (_to is IDirectoryItem directory)
				{
					// An existing destination folder is reused as is; a newly created one receives
					// the source's attributes and modification time.
					if (!directory.Exists())
					{
						directory.Create();
						directory.Attributes = _from.Attributes;
						directory.ModificationDateUtc = _from.ModificationDateUtc;
						_createdDir = true;
					}
				}
				else
				{
					// CopyTo overwrites, and the rollback deletes what it copied: a file already at
					// the destination stops the move before it is touched.
					if (_to.Exists())
					{
						throw new IOException($"The file '{_to.Path}' already exists");
					}
					if (_copy)
					{
						_from.CopyTo(_to.Path, false);
					}
					else
					{
						try
						{
							_from.MoveTo(_to.Path);
						}
						catch
						{
							_from.CopyTo(_to.Path, false);
							_copied = true;
						}
					}
				}
			}

			public void Rollback()
			{
				if (_committed)
				{
					throw new InvalidOperationException("Already committed, can't rollback");
				}
				if (_to is IDirectoryItem directory)
				{
					if (_createdDir)
					{
						directory.Delete();
						_createdDir = false;
					}
				}
				else
				{
					// A copy is undone by deleting it; a moved file is moved back to its old path.
					if (_copy || _copied)
					{
						_to.Delete();
						_copied = false;
					}
					else
					{
						_to.MoveTo(_from.Path);
					}
				}
			}

			public void Commit()
			{
				if (_committed)
				{
					throw new InvalidOperationException("Already committed, can't commit again");
				}

				// A moved file is already gone from the source. Copied files and folders, which are
				// only recreated at the destination, still have to be removed from the source.
				if (_copy || _copied || _from is IDirectoryItem)
				{
					// delete the file even if it is read-only
					_from.Attributes = _from.Attributes & ~FileAttributes.ReadOnly & ~FileAttributes.System;
					_from.Delete();
				}

				_committed = true;
			}

			public override string ToString()
			{
				return $"{(_copy ? "Copy" : "Move")} from '{_from.Path}' to '{_to.Path}'";
			}
		}

		#endregion		

		#region Object overrides

		public override string ToString()
		{
			return StringTemplate.Format("[Directory] \"{path}\"", new { path = Path });
        }

		#endregion
    }
}
