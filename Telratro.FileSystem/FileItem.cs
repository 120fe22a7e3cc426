/*
 * Wraps one long-path-capable file as an IFileItem, passing names, attributes, timestamps, copy,
 * move, delete and open calls to the wrapped FileInfo. The parent directory and any stream it
 * opens are passed through Intercept before being returned. ContentType looks up the extension's
 * MIME type under HKEY_CLASSES_ROOT and keeps each answer in a static cache shared by all
 * instances. It falls back to a generic binary type when nothing is found.
 */
#region Using directives

using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using Telratro.Core.FileSystem;
using Telratro.Utils;
using Telratro.Utils.Text;

#endregion

namespace Telratro.FileSystem
{
	public class FileItem : IFileItem
	{
		#region Fields

		private readonly Pri.LongPath.FileInfo _file;

		/// <summary>
		/// Returned by ContentType when the file has no extension or the registry holds no value
		/// for it.
		/// </summary>
		private const string DefaultContentType = "application/octet-stream";

		#endregion

		#region .ctor

		public FileItem(Pri.LongPath.FileInfo file)
		{
			_file = file;
		}

		public FileItem(string path)
		{
			_file = new Pri.LongPath.FileInfo(path);
		}

		#endregion

		#region IFileSystemEntry implementation

		public string Name => _file.Name;

		
		public string Path => _file.FullName;

		public void Delete(bool recycle = false)
		{
			if (recycle)
			{
				Interop.SendToRecycleBin(Path);
			}
			else
			{
				_file.Delete();
			}
		}

		public bool Exists()
		{
			return _file.Exists;
		}

		#endregion

		#region IFileItem implementation

		public IDirectoryItem Parent => new DirectoryItem(_file.Directory).Intercept();

		public DateTime ModificationDateUtc
		{
			get => _file.LastWriteTimeUtc;
			set => _file.LastWriteTimeUtc = value;
		}

		public FileAttributes Attributes
		{
			get => _file.Attributes;
			set => _file.Attributes = value;
		}

		public bool IsSystem
		{
			get => _file.Attributes.HasFlag(FileAttributes.System);
			set
			{
				if (value)
				{
					_file.Attributes |= FileAttributes.System; // Add system flag
				}
				else
				{
					_file.Attributes &= ~FileAttributes.System; // Remove system flag
				}
			}
		}

		public bool IsHidden
		{
			get => _file.Attributes.HasFlag(FileAttributes.Hidden);
			set
			{
				if (value)
				{
					_file.Attributes |= FileAttributes.Hidden; // Add hidden flag
				}
				else
				{
					_file.Attributes &= ~FileAttributes.Hidden; // Remove hidden flag
				}
			}
		}

		public bool IsReparsePoint => _file.Attributes.HasFlag(FileAttributes.ReparsePoint);

		public void MoveTo(string newPath)
		{
			Pri.LongPath.File.Move(Path, newPath);
		}

		public void CopyTo(string destination, bool showUI)
		{
			if (showUI)
			{
				Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(Path, destination, UIOption.AllDialogs, UICancelOption.ThrowException);
			}
			else
			{
				// Overwrites any existing destination file without asking.
				Pri.LongPath.File.Copy(Path, destination, true);
			}
		}

		/// <summary>
		/// Opens for reading with ReadWrite sharing, so a file that another process is writing can
		/// still be probed; only UnauthorizedAccessException yields true, and any other failure
		/// yields false.
		/// </summary>
		public bool IsAccessDenied()
		{
			try
			{
				_file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite).Dispose();
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return true;
			}
			catch (Exception ) // anything else
			{
				return false;
			}
		}
		
		public long Size => _file.Length;

		public string ContentType => GetContentType(_file.Extension) ?? DefaultContentType;

		public Stream OpenRead()
		{
			// FileShare.Read lets other processes read the file, but not write to it, while this
			// stream is open.
			return _file.Open(FileMode.Open, FileAccess.Read, FileShare.Read).Intercept();
		}

		public Stream OpenWrite()
		{
			return _file.OpenWrite().Intercept();
		}

		#endregion

		#region IFileItem members

		public void ReplaceWith(IFileItem sourceFile)
		{
			Interop.ReplaceFile(Path, sourceFile.Path, null);
		}

		/// <summary>
		/// Maps an extension to its content type or to null; null answers are stored too, so a
		/// missing registry entry is not queried again. Keys are case-sensitive, so .PDF and .pdf
		/// are cached separately.
		/// </summary>
		private static readonly ConcurrentDictionary<string, string> _contentTypes = new ConcurrentDictionary<string, string>();

		private static string GetContentType(string extension)
		{
			if (!extension.IsNullOrEmpty())
			{
				// An extension given without a leading dot gets one, so txt becomes .txt, matching
				// how extension keys are named in the registry.
				if (!extension.StartsWith("."))
				{
					extension = "." + extension;
				}
				return _contentTypes.GetOrAdd(extension, GetContentTypeFromRegistry);
			}

			return null;
		}

		private static string GetContentTypeFromRegistry(string extension)
		{
			using (var subKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(extension))
			{
				if (subKey != null)
				{
					// An extension key without a Content Type value yields null here.
					return (string) subKey.GetValue("Content Type"); // MIMEType
				}
			}

			return null;
		}

		#endregion

		#region Object Overrides

		public override string ToString()
		{
			return StringTemplate.Format("[File] \"{path}\"", new { path = Path });
        }

		#endregion
    }
}
