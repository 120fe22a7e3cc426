using System;
using System.IO;

namespace Telratro.Core.FileSystem
{
	/// <summary>
	/// Interface representing a component capable of watching for item events in a file system.
	/// </summary>
	public interface IFileWatcher :
        IDisposable
	{
		/// <summary>
		/// Gets the path to the item watched by this object.
		/// </summary>
		string Path
		{
			// This is the root that relative paths in the ignore list are resolved against.
			get;
		}

		/// <summary>
		/// Starts watching for events.
		/// </summary>
		void Start();

		/// <summary>
		/// Gets a value indicating whether this object raises events or not.
		/// </summary>
		bool IsEnabled
		{
			// Events are raised only while this is true, which happens once Start has been called.
			get;
		}

		/// <summary>
		/// Occurs when a file is created in the watched file system.
		/// </summary>
		event EventHandler<FileSystemEventArgs> FileCreated;

		/// <summary>
		/// Occurs when a file is deleted in the watched file system.
		/// </summary>
		event EventHandler<FileSystemEventArgs> FileDeleted;

		/// <summary>
		/// Occurs when a file is modified in the watched file system.
		/// </summary>
		event EventHandler<FileSystemEventArgs> FileModified;

		/// <summary>
		/// Occurs when a file is renamed in the watched file system.
		/// </summary>
		event EventHandler<RenamedEventArgs> FileRenamed;

		/// <summary>
		/// Adds a specific file or directory to the list of FileSystemWatcher ignoring events.
		/// </summary>
		/// <param name="relativePath">Relative Path</param>
		/// <param name="recursive">Specified value indicating if items descendant to relativePath are ignored</param>
		void AddToIgnoreList(string relativePath, bool recursive);

		/// <summary>
		/// Removes a specific file or directory from the list of FileSystemWatcher ignoring events.
		/// </summary>
		/// <param name="relativePath">Relative Path</param>
		void RemoveFromIgnoreList(string relativePath);
	}
}
