namespace Telratro.Core.Business
{
	/// <summary>
	/// Storage of the account, in bytes. A MaxSpace of 0 or less means unlimited storage; the used
	/// space includes the recycle bin.
	/// </summary>
	public class StorageInfo
	{
		public long MaxSpace { get; set; }

		public long UsedSpace { get; set; }

		public long RecycleBinSize { get; set; }

		public bool IsLimited => MaxSpace > 0;

		/// <summary>
		/// Meaningful only when <see cref="IsLimited"/>; negative once the quota is exceeded.
		/// </summary>
		public long FreeSpace => MaxSpace - UsedSpace;

		public bool IsQuotaExceeded => IsLimited && UsedSpace > MaxSpace;
	}
}
