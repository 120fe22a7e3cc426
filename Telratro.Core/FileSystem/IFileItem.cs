using System.IO;

namespace Telratro.Core.FileSystem
{
	/// <summary>
	/// Interface representing a file in a file system.
	/// </summary>
	public interface IFileItem : IFileSystemEntry
	{
		/// <summary>
		/// Gets the file size.
		/// </summary>
		long Size { get; }

		/// <summary>
		/// Gets the file content type.
		/// </summary>
		string ContentType { get; }

		/// <summary>
		/// Opens a stream containing this file's data in read-only access.
		/// </summary>
		/// <returns>A <see cref="Stream"/> object.</returns>
		Stream OpenRead();

		/// <summary>
		/// Opens a stream containing this file's data in read/write access.
		/// </summary>
		/// <returns>A <see cref="Stream"/> object.</returns>
		Stream OpenWrite();

		/// <summary>
		/// Replaces the contents of the current instance of this file with
		/// the contents of another file instance.
		/// </summary>
		/// <param name="sourceFile">File which will "replace" this instance.</param>
		void ReplaceWith(IFileItem sourceFile);
	}
}
