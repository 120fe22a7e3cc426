using System.Collections.Generic;

namespace Telratro.Core
{
	/// <summary>
	/// Copies items into the sync folder: chosen files and folders, or the media of a device.
	/// </summary>
	public interface IFileImportManager
	{
		void ImportSpecificItems(IEnumerable<string> paths);
		void ImportMediaFromDevice(string rootPath);
	}
}
