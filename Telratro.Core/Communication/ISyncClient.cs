using System;
using System.Collections.Generic;
using Telratro.Core.Business;
using Telratro.Core.FileSystem;

namespace Telratro.Core.Communication
{
	/// <summary>
	/// The client of the storage server: session, account, items and transfers, sharing,
	/// notifications, updates, and the server's change notifications.
	/// </summary>
	public interface ISyncClient
	{
		/// <param name="interactive">Whether the client may ask the user (e.g. for proxy
		/// credentials).</param>
		AccountInfo Login(string email, string password, bool interactive);
		void Logout();
		AccountInfo GetAccountInfo();
		Account GetAccount();
		void CreateAccount(AccountCreationInfo info);
		/// <summary>
		/// passPhrase is null for <see cref="SecurityType.Auto"/>.
		/// </summary>
		void SetAccountSecurity(SecurityType securityType, string passPhrase);
		void SetPassPhrase(string passPhrase);
		void UnlinkDevice();
		string GetWebAccessUrl();
		/// <summary>
		/// relativeUri is relative to the server address.
		/// </summary>
		void ResendValidationEmail(string relativeUri);
		/// <summary>
		/// Applies changed settings (proxy, bandwidth limits, language, server address).
		/// </summary>
		void NotifySettingsChanged();
		bool CheckProxy(string hostName, int port, string userName, string password, string domain);

		IEnumerable<SyncItem> GetItems(long parentId);
		/// <summary>
		/// The item's ancestors from the top down, the root left out, the item itself last.
		/// </summary>
		IList<SyncItem> GetLogicalPath(long itemId);
		IEnumerable<ServerDirectoryChange> GetChangesSince(long changeId);
		/// <summary>
		/// Sets the new folder's Id and modification date.
		/// </summary>
		void CreateFolder(SyncItem item);
		/// <summary>
		/// Sets the item's Id, which changes when the upload makes a new version.
		/// </summary>
		void UploadItem(SyncItem item, IFileItem source, IProgress<double?> progress);
		void DownloadItem(SyncItem item, IFileItem target, IProgress<double?> progress);
		void DeleteItem(long id);
		/// <summary>
		/// Moves the item under its ParentId.
		/// </summary>
		void MoveItem(SyncItem item);
		/// <summary>
		/// Renames the item to its Name.
		/// </summary>
		void RenameItem(SyncItem item);
		void ResumeTransfers();
		void CancelCurrentTransfer();

		string GetAccessLink(long itemId);
		/// <summary>
		/// Null when no link was made.
		/// </summary>
		string ShareByLink(IEnumerable<long> itemIds);
		void ShareByEmail(EmailShareCreationInfo info);
		IList<Contact> SearchContacts(string searchText);
		void SendToFriend(string email, string message);

		StorageInfo GetStorageInfo();
		void EmptyRecycleBin();
		/// <summary>
		/// Null when there is none.
		/// </summary>
		CrmNotification GetCrmNotification();
		void MarkCrmNotificationAsRead(int id);

		/// <summary>
		/// Null when no newer version exists.
		/// </summary>
		SoftwareUpdateInfo CheckUpdate();
		void DownloadUpdate(string version, IFileItem target);

		void StartListeningToServerChanges();
		void StopListeningToServerChanges();
		event EventHandler<DirectoryChangedEventArgs> DirectoryChanged;

		event EventHandler ConnectionLost;
		event EventHandler ConnectionRestored;
		event EventHandler DeviceDissociated;
		event EventHandler PasswordChanged;
		event EventHandler PaymentDefault;
	}
}
