/*
 * Turns paths into file and directory wrappers and answers path-level queries: existence, temp
 * files, watchers and drive details. CreateWatcher, GetTempFile and Exists catch any exception and
 * pass it to IOExceptionHelper.TranslateException. They rethrow the original when no more specific
 * exception was raised.
 */
#region Using directives

using System;
using System.IO;
using Telratro.Core.FileSystem;
using Telratro.Utils;

#endregion

namespace Telratro.FileSystem
{
	public class FileSystemProvider : IFileSystem
	{
		#region IFileSystem implementation

		public IDirectoryItem GetDirectory(string path)
		{
			return new DirectoryItem(path);
		}

		public IFileItem GetFile(string path)
		{
			return new FileItem(path).Intercept();
		}

		public IFileSystemEntry GetExistingFileOrDirectory(string path)
		{
			// The file check runs first; null is returned when the path is neither a file nor a
			// directory.
			var file = GetFile(path);
			if (file.Exists())
			{
				return file;
			}
			var directory = GetDirectory(path);
			if (directory.Exists())
			{
				return directory;
			}
			return null;
		}

		public IFileWatcher CreateWatcher(string path)
		{
			try
			{
				return new FileWatcher(path, this);
			}
			catch (Exception ex)
			{
				IOExceptionHelper.TranslateException(ex);
				// Reached only when TranslateException did not throw; this rethrows the original
				// exception with its stack trace.
				throw;
			}
		}

		public IFileItem GetTempFile()
		{
			try
			{
				// GetTempFileName creates an empty file on disk, so the returned item already
				// exists.
				var path = Pri.LongPath.Path.GetTempFileName();
				return GetFile(path);
			}
			catch (Exception ex)
			{
				IOExceptionHelper.TranslateException(ex);
				throw;
			}
		}

		public bool Exists(string path)
		{
			try
			{
				return Pri.LongPath.File.Exists(path) || Pri.LongPath.Directory.Exists(path);
			}
			catch (Exception ex)
			{
				IOExceptionHelper.TranslateException(ex);
				throw;
			}
		}

		/// <summary>
		/// Builds a multi-line report; the drive type is added only when the root exists, and the
		/// format and free space only when the drive is ready, the latter written as
		/// available/total in bytes.
		/// </summary>
		public string GetFolderDetails(string folder)
		{
			try
			{
				var builder = new System.Text.StringBuilder();
				builder.AppendLineFormat("Exists: {0}", Pri.LongPath.Directory.Exists(folder));

				var root = Pri.LongPath.Path.GetPathRoot(folder);
				if (!root.IsNullOrEmpty() && Pri.LongPath.Directory.Exists(root))
				{
					var driveInfo = new DriveInfo(root);
					builder.AppendLineFormat("Drive type: {0}", driveInfo.DriveType);
					if (driveInfo.IsReady)
					{
						builder.AppendLineFormat("Drive format: {0}", driveInfo.DriveFormat);
						builder.AppendLineFormat("Free space: {0}/{1}", driveInfo.AvailableFreeSpace, driveInfo.TotalSize);
					}
				}

				return builder.ToString();
			}
			catch (DirectoryNotFoundException)
			{
				return "Directory not found";
			}
		}

		#endregion
    }
}
