using System;
using System.IO;

namespace Telratro.Core.FileSystem
{
	/// <summary>
	/// Interface representing an entity in a file system. An entity can be a directory or a file.
	/// </summary>
	public interface IFileSystemEntry
	{
		/// <summary>
		/// Gets the name of this instance.
		/// </summary>
		/// <remarks>
		/// The name is actually the final path item of this instance.
		/// </remarks>
		string Name { get; }

		/// <summary>
		/// Gets the entire path of this instance.
		/// </summary>
		string Path { get; }

		/// <summary>
		/// Deletes this instance.
		/// </summary>
		/// <param name="recycle">A value indicating whether the item should be moved
		/// to the containing drive's recycling bin.</param>
		/// <remarks>
		/// This method will also recursively delete any child item in case this
		/// instance is a directory.
		/// </remarks>
		void Delete( bool recycle = false );

		/// <summary>
		/// Returns whether the item exists in the file system.
		/// </summary>
		bool Exists();

		/// <summary>
		/// Gets the parent item of this instance.
		/// </summary>
		/// <remarks>
		/// The special value null is returned in case this instance is a root item.
		/// </remarks>
		IDirectoryItem Parent { get; }

		/// <summary>
		/// Gets or sets the date/time of the last modification to this directory or file.
		/// </summary>
		DateTime ModificationDateUtc { get; set; }

		/// <summary>
		/// Gets or sets the attributes associated with this directory or file.
		/// </summary>
		FileAttributes Attributes { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this item is marked as a system item or not.
		/// </summary>
		bool IsSystem { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this item is marked as a hidden item or not.
		/// </summary>
		bool IsHidden { get; set; }

		/// <summary>
		/// Gets a value indicating if this item is a reparse point or not
		/// </summary>
		/// <remarks>
		/// This may be a directory Symbolic Link in which case it'll be treated as a regular
		/// sub-directory
		/// </remarks>
		bool IsReparsePoint { get; }

		/// <summary>
		/// Moves this directory or file to a new location.
		/// </summary>
		/// <param name="newPath">New location.</param>
		void MoveTo( string newPath );

		/// <summary>
		/// Copies this item to the specified destination.
		/// <para>The destination folder must be empty, if exists.</para>
		/// </summary>
		void CopyTo( string destination , bool showUI = false );

		/// <summary>
		/// Returns true if an UnauthorizedAccessException occurs when trying to access
		/// the entry information
		/// </summary>
		bool IsAccessDenied();
	}
}
