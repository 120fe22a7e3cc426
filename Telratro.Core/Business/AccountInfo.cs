namespace Telratro.Core.Business
{
	/// <summary>
	/// The account's configuration as the server gives it at login: ids, user, security, limits,
	/// storage and recycle bin.
	/// </summary>
	public class AccountInfo
	{
		public long UserId { get; set; }

		/// <summary>
		/// The server folder that the sync folder mirrors.
		/// </summary>
		public long RootItemId { get; set; }

		/// <summary>
		/// The latest server change; changes are asked for from there on.
		/// </summary>
		public long LastChangeId { get; set; }

		public string UserName { get; set; }

		public string UserMail { get; set; }

		public SecurityType SecurityType { get; set; }

		public bool PaymentRequired { get; set; }

		public bool IsPaidAccount { get; set; }

		public FileSizeLimits FileSizeLimits { get; set; }

		public long MaxSpace { get; set; }

		public long UsedSpace { get; set; }

		public long RecycleBinSize { get; set; }

		public bool IsRecycleBinEnabled { get; set; }

		/// <summary>
		/// Set by the client too, once it told the user that deleted items go to the bin.
		/// </summary>
		public bool RecycleBinAlreadyUsed { get; set; }

		public StorageInfo GetStorageInfo()
		{
			return new StorageInfo { MaxSpace = MaxSpace, UsedSpace = UsedSpace, RecycleBinSize = RecycleBinSize };
		}
	}
}
