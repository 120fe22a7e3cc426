namespace Telratro.Core.Business
{
	/// <summary>
	/// Totals over the synced files, for plug-ins. TotalSize is null when there is no file.
	/// </summary>
	public class FileStatistics
	{
		public long? TotalSize { get; set; }

		public int FileCount { get; set; }
	}
}
