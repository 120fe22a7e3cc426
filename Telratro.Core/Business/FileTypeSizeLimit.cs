using System.Collections.Generic;

namespace Telratro.Core.Business
{
	/// <summary>
	/// Size limit for the files whose extension (without the dot) is listed.
	/// </summary>
	public class FileTypeSizeLimit
	{
		public long MaxFileSize { get; set; }

		public IEnumerable<string> Extensions { get; set; }
	}
}
