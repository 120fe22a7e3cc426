using System.Collections.Generic;

namespace Telratro.Core.FileSystem
{
	/// <summary>
	/// Interface representing a directory in a file system.
	/// </summary>
	public interface IDirectoryItem : IFileSystemEntry
	{
		/// <summary>
		/// Gets the child items of this instance.
		/// </summary>
		IEnumerable<IFileSystemEntry> GetChildren();

		/// <summary>
		/// Gets all of the descendant items of this instance by recursively
		/// collecting child items.
		/// </summary>
		IEnumerable<IFileSystemEntry> GetDescendants();

		/// <summary>
		/// Creates the actual physical directory instance if it didn't already
		/// exist.
		/// </summary>
		void Create();

		/// <summary>
		/// Attempt to move this directory to path newPath and if attempt fails
		/// and attempt result state is indeterminate then rollback the changes.
		/// 
		/// This method works around an NTFS issue when attempting to move
		/// directories with remote source or destination network shared drive.
		/// It can leave the directory in an incorrect target location if code
		/// raises network timeout or connectivity level exception.
		/// </summary>
		/// <param name="newPath">The new location</param>
		/// <returns>True if the move succeeded but some sources could not be removed, false otherwise. Exception thrown on general or unknown error</returns>
		bool MoveWithRollback(string newPath);
	}
}
