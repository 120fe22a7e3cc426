#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telratro.Core.FileSystem;

#endregion

namespace Telratro.FileSystem
{
	/// <summary>
	/// Watches a folder and its subfolders through a FileSystemWatcher. Event names are relative to
	/// the watched folder and full paths are absolute; events for paths in the ignore list are
	/// dropped.
	/// </summary>
	public class FileWatcher : IFileWatcher
	{
		#region Fields

		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FileWatcher));

		private readonly IFileSystem _fileSystem;

		private readonly FileSystemWatcher _watcher;

		/// <summary>
		/// One entry per AddToIgnoreList call, so a path added twice stays ignored until it is
		/// removed twice.
		/// </summary>
		private readonly List<Tuple<string, bool>> _ignoreList = new List<Tuple<string, bool>>();

		private volatile bool _isEnabled;

		#endregion

		#region .ctor

		public FileWatcher(string path, IFileSystem fileSystem)
		{
			_fileSystem = fileSystem;
			// Events are raised only once Start sets EnableRaisingEvents.
			_watcher = new FileSystemWatcher(path)
			{
				IncludeSubdirectories = true,
				NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
			};
			_watcher.Created += (sender, e) => Raise(FileCreated, e);
			_watcher.Deleted += (sender, e) => Raise(FileDeleted, e);
			_watcher.Changed += WatcherChanged;
			_watcher.Renamed += WatcherRenamed;
			_watcher.Error += (sender, e) => _log.Error($"File watcher error on '{Path}'", e.GetException());
		}

		#endregion

		#region IFileWatcher implementation

		public string Path => _watcher.Path;

		public bool IsEnabled => _isEnabled;

		public event EventHandler<FileSystemEventArgs> FileCreated;

		public event EventHandler<FileSystemEventArgs> FileDeleted;

		public event EventHandler<FileSystemEventArgs> FileModified;

		public event EventHandler<RenamedEventArgs> FileRenamed;

		public void Start()
		{
			_isEnabled = true;
			_watcher.EnableRaisingEvents = true;
		}

		public void AddToIgnoreList(string relativePath, bool recursive)
		{
			lock (_ignoreList)
			{
				_ignoreList.Add(Tuple.Create(Normalize(relativePath), recursive));
			}
		}

		public void RemoveFromIgnoreList(string relativePath)
		{
			var path = Normalize(relativePath);
			lock (_ignoreList)
			{
				var index = _ignoreList.FindIndex(i => string.Equals(i.Item1, path, StringComparison.OrdinalIgnoreCase));
				if (index >= 0)
				{
					_ignoreList.RemoveAt(index);
				}
			}
		}

		public void Dispose()
		{
			_isEnabled = false;
			_watcher.Dispose();
		}

		#endregion

		#region Helper methods

		private void Raise(EventHandler<FileSystemEventArgs> handler, FileSystemEventArgs e)
		{
			if (_isEnabled && !IsIgnored(e.Name))
			{
				handler?.Invoke(this, e);
			}
		}

		/// <summary>
		/// Only files count as modified: a folder changes whenever its content does.
		/// </summary>
		private void WatcherChanged(object sender, FileSystemEventArgs e)
		{
			if (_isEnabled && !IsIgnored(e.Name) && !_fileSystem.GetDirectory(e.FullPath).Exists())
			{
				FileModified?.Invoke(this, e);
			}
		}

		/// <summary>
		/// A rename or a move inside the watched folder; the client's own renames have both names in
		/// the ignore list.
		/// </summary>
		private void WatcherRenamed(object sender, RenamedEventArgs e)
		{
			if (_isEnabled && !IsIgnored(e.OldName) && !IsIgnored(e.Name))
			{
				FileRenamed?.Invoke(this, e);
			}
		}

		/// <summary>
		/// True for a path in the ignore list, or below a path added as recursive. Paths compare
		/// without regard to case or separator, as on Windows.
		/// </summary>
		private bool IsIgnored(string relativePath)
		{
			var path = Normalize(relativePath);
			lock (_ignoreList)
			{
				return _ignoreList.Any(i => string.Equals(i.Item1, path, StringComparison.OrdinalIgnoreCase) ||
				                            (i.Item2 && path.StartsWith(i.Item1 + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)));
			}
		}

		private static string Normalize(string relativePath)
		{
			return (relativePath ?? string.Empty).Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar)
				.Trim(System.IO.Path.DirectorySeparatorChar);
		}

		#endregion
	}
}
