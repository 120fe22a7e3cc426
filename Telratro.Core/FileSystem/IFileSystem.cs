/*
 * Declares path-based access to directories, files, watchers and temp files, plus existence checks
 * and folder details returned as a string.
 */
namespace Telratro.Core.FileSystem
{
	public interface IFileSystem
	{
		IDirectoryItem GetDirectory(string path);
		IFileItem GetFile(string path);
		IFileSystemEntry GetExistingFileOrDirectory(string path);
		IFileWatcher CreateWatcher(string path);
		IFileItem GetTempFile();
		bool Exists(string path);
		string GetFolderDetails(string folder);
    }
}
