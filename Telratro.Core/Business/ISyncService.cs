/*
 * Many members share names and parameters with ISyncClient, but the sharing members take relative
 * paths or SyncItems where the client takes server ids, and MarkCrmNotificationAsRead takes the
 * whole notification where the client takes only its int id.
 */
using System.Collections.Generic;

namespace Telratro.Core.Business
{
	/// <summary>
	/// The sync engine as the UI and the shell requests use it: account session, sync control,
	/// sharing, storage, notifications and history.
	/// </summary>
	public interface ISyncService
	{
		void Login(string email, string password, bool interactive);
		void Logout();
		bool IsLoggedIn { get; }
		string LoggedInUserName { get; }
		string LoggedInUserEmail { get; }
		AccountInfo AccountInfo { get; }
		Account Account { get; }
		/// <summary>
		/// Set by the login when the sync folder should be renamed first.
		/// </summary>
		bool DisplayRenameDirectory { get; }

		void CreateAccount(AccountCreationInfo info);
		void SetAccountSecurity(SecurityType securityType, string passPhrase);
		void SetPassPhrase(string passPhrase);
		void UnlinkDevice();
		string GetWebAccessUrl();
		/// <summary>
		/// Takes a relative URI of the kind
		/// AccountNotConfirmedException.ResendValidationRelativeUri carries.
		/// </summary>
		void ResendActivationEmail(string relativeUri);

		bool CanResumeSync { get; }
		bool CanSuspendSync { get; }
		bool IsSyncEnabled { get; }
		void ResumeSync();
		void SuspendSync();
		void ForceFullNextSync();
		void NotifySettingsChanged();
		bool MoveSyncFolder(string newSyncFolder);
		/// <summary>
		/// A plain object exposed for locking, as ISyncQueueManager also exposes one.
		/// </summary>
		object SyncLock { get; }

		string GetAccessLink(string path);
		string ShareByLink(IList<string> files);
		void ShareByEmail(IEnumerable<Contact> recipients, string title, string message, IList<SyncItem> items, bool secure, string password, bool isSharedFolder, bool notify);
		IList<Contact> SearchContacts(string searchText);
		void SendToFriend(string friendEmail, string message);

		StorageInfo GetStorageInfo();
		void EmptyRecycleBin();
		bool CheckProxy(string hostName, int port, string userName, string password, string domain);

		bool HasUnreadNotifications { get; }
		IEnumerable<UnsyncedItem> GetUnsyncedItems();
		void MarkNotificationsAsRead();
		int CountOperationHistory(string searchText);
		/// <summary>
		/// start and count page the results, the first 100 by default; CountOperationHistory takes
		/// the same searchText, so a caller can get the total for the same search.
		/// </summary>
		IEnumerable<HistoryEntry> SearchOperationHistory(string searchText, string sortColumns, int start = 0, int count = 100);
		void MarkCrmNotificationAsRead(CrmNotification notification);
	}
}
