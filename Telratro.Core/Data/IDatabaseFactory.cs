namespace Telratro.Core.Data
{
	/// <summary>
	/// Gives the sync database of the account set in Email; each account has its own.
	/// </summary>
	public interface IDatabaseFactory
	{
		string Email { get; set; }
		ISyncDatabase GetSyncDatabase();
		void CloseCurrentConnection();
		void CloseAllConnections();
		/// <summary>
		/// With reset, the database is created anew.
		/// </summary>
		void CreateOrUpgradeDatabase(bool reset);
	}
}
