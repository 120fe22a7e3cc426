using System.Collections.Generic;

namespace Telratro.Core.Business
{
	/// <summary>
	/// Largest file size the account may upload: a limit per file type wins over the default.
	/// </summary>
	public class FileSizeLimits
	{
		public long DefaultMaxFileSize { get; set; }

		public IEnumerable<FileTypeSizeLimit> ByType { get; set; }
	}
}
