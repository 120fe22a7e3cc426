/*
 * Relative REST paths kept as constants, all sitting under the rest/ root. Several of them carry
 * {name} placeholders in the path or query string. Several also share one path string, so the path
 * alone does not select the operation.
 */
namespace Telratro.Communication
{
    internal static class RestRequests
    {
        #region PUBLIC CONSTANTS

        // Root
        public const string RestRoot = "rest/";

        // Server commands
        public const string Noop = "noop";
        public const string Test = "test";

        // Client commands
        public const string Config = "config";

        // Account
        public const string CreateAccount = "account";
        /// <summary>
        /// Uses the same string as CreateAccount, so both names point at one path.
        /// </summary>
        public const string Account = "account";
        public const string AccountSecurity = "account/security";

        // Authentication
        public const string ValidateAccount = "authentication/validate";
        public const string AuthenticationToken = "authentication/token";

        // Modifications
        public const string ModificationsSince = "account/modification?since={changeId}&nowait={noWait}";

        // Quota
        public const string Quota = "account/quota";

        // Ban
        public const string BanDevice = "account/device/ban";

        // Items
        /// <summary>
        /// Placeholders such as {id} must be replaced by the caller; the strings are not valid
        /// paths as they stand.
        /// </summary>
        public const string GetItems = "item/{parentId}/item";
        /// <summary>
        /// DownloadItem, DeleteItem, RenameItem, MoveItem and GetAccessLink are all item/{id}.
        /// RestContentTypes defines Rename, Move and AccessLink types whose names match three of
        /// these.
        /// </summary>
        public const string DownloadItem = "item/{id}";
        /// <summary>
        /// UploadItem and CreateFolder are both addressed by the parent item's id, not by the new
        /// item's id.
        /// </summary>
        public const string UploadItem = "item/{parentId}/file";
        public const string DeleteItem = "item/{id}";
        public const string RenameItem = "item/{id}";
        public const string MoveItem = "item/{id}";
        public const string CreateFolder = "item/{parentId}/folder";
        public const string GetAccessLink = "item/{id}";
        public const string GetLogicalPath = "item/{id}/path";

        // Recycle bin
        public const string RecycleBin = "item/bin";

        // Client updates
        public const string CheckUpdate = "client/update?code={AppCode}&version={Version}";
        /// <summary>
        /// Uses the same code and version query as CheckUpdate, but under client/download.
        /// </summary>
        public const string DownloadUpdate = "client/download?code={AppCode}&version={Version}";

        // Friends
        public const string SendToFriend = "sendTo";

        // Shares
        public const string ShareByEmail = "share/mail";
        /// <summary>
        /// By name, ShareByLink pairs with LinkShareCreationDTO and ShareByEmail with
        /// EmailShareCreationDTO.
        /// </summary>
        public const string ShareByLink = "share/link";

        // Search
        public const string SearchContacts = "contact/search?q={searchText}";

        // Notification
        public const string GetNotification = "notification";
        /// <summary>
        /// GetNotification has no placeholder, while PutNotification addresses a single
        /// notification by {id}.
        /// </summary>
        public const string PutNotification = "notification/{id}";

        #endregion
    }
}
