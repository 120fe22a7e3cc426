/*
 * Keeps a sync status for each path under the sync folder and answers requests that the shell
 * sends over IPC. Status changes come in through the Set methods, ClearStatus, UpdatePath and
 * InitItemsStatusCache, which edit a path trie while holding a lock on that trie.
 * UpdateParentStates folds each change into every ancestor that holds an entry, so a folder can
 * show Synchronizing or Error when an item below it does. Changed paths and their ancestors are
 * refreshed in the shell, and the refreshes can be queued per thread between DeferRefreshIcons and
 * disposal of its result. The constructor starts the IPC server, incoming requests go to a handler
 * chosen by their exact type, and Dispose stops the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using log4net;
using Pri.LongPath;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Messages;
using static Telratro.Core.Services;
using Telratro.IPC;
using Telratro.IPC.Messages;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Collections;
using Telratro.Utils.IO;

namespace Telratro.Business
{
    internal class ShellRequestManager : IDisposable
    {
        // Inside namespace Telratro.Business these names would bind to the classes, not to the services.
        private static Core.ISettingsProvider SettingsProvider => Core.Services.SettingsProvider;
        private static Core.Business.ISyncService SyncService => Core.Services.SyncService;
        private static Core.IFileImportManager FileImportManager => Core.Services.FileImportManager;

        private static readonly ILog _log = LogManager.GetLogger(typeof(ShellRequestManager));
        /// <summary>
        /// Keyed by path relative to the sync folder, with the empty path standing for the sync
        /// folder itself, and also used as the lock object for every read and edit of the trie. A
        /// directory's payload counts its own status plus the summed counters of the entries
        /// beneath it.
        /// </summary>
        private readonly PathTrie<StatusCount> _itemStatusCache = new PathTrie<StatusCount>();
        /// <summary>
        /// Maps a request's exact runtime type to its handler; InitIpcServer fills it before IPC
        /// starts.
        /// </summary>
        private readonly Dictionary<Type, Action<IpcRequestEventArgs>> _ipcRequestHandlers = new Dictionary<Type, Action<IpcRequestEventArgs>>();

        /// <summary>
        /// Per thread, so deferring on one thread does not queue refreshes raised on another.
        /// </summary>
        private readonly ThreadLocal<bool> _deferRefresh = new ThreadLocal<bool>();
        /// <summary>
        /// Per-thread queue of relative paths waiting for a shell refresh; each thread gets an
        /// empty one on first use.
        /// </summary>
        private readonly ThreadLocal<RootPathCollection> _deferredRefreshList = new ThreadLocal<RootPathCollection>(() => new RootPathCollection());

        public ShellRequestManager()
        {
            // Handlers are registered and IPC is started here, so requests can arrive as soon as
            // construction finishes.
            InitIpcServer();
        }

        /// <summary>
        /// Queues overlay refreshes raised on the calling thread until the returned object is
        /// disposed, which then sends them. Wrap bulk status changes in a using block, as
        /// InitItemsStatusCache does.
        /// </summary>
        public IDisposable DeferRefreshIcons()
        {
            _deferRefresh.Value = true;
            return new DisposableAction(FlushDeferredRefresh);
        }

        private void FlushDeferredRefresh()
        {
            // The list is copied and cleared and the flag is dropped before sending, and each path
            // is sent with allowDefer false, so these refreshes go straight to the shell instead
            // of being queued again.
            var entries = _deferredRefreshList.Value.ToList();
            _deferredRefreshList.Value.Clear();
            _deferRefresh.Value = false;
            entries.ForEach(i => RefreshIconOverlay(i, false));
        }

        public void SetUpToDate(SyncItem item)
        {
            SetStatus(item.RelativePath, item.IsDirectory, ShellItemStatus.UpToDate);
        }

        public void SetSynchronizing(SyncItem item)
        {
            SetStatus(item.RelativePath, item.IsDirectory, ShellItemStatus.Synchronizing);
        }

        public void SetError(SyncItem item)
        {
            SetStatus(item.RelativePath, item.IsDirectory, ShellItemStatus.Error);
        }

        public void SetError(string relativePath, bool isDirectory)
        {
            SetStatus(relativePath, isDirectory, ShellItemStatus.Error);
        }

        public void SetIgnored(SyncItem item)
        {
            SetStatus(item.RelativePath, item.IsDirectory, ShellItemStatus.Ignored);
        }

        /// <summary>
        /// Removes the cached entry, so the path reports no status and its counts are taken out of
        /// each ancestor that holds an entry.
        /// </summary>
        public void ClearStatus(SyncItem item)
        {
            SetStatus(item.RelativePath, item.IsDirectory, null);
        }

        /// <summary>
        /// Central edit of the trie: it updates the entry for one path, refreshes that path if what
        /// the shell shows has changed, then passes the change in counters up to the ancestors. A
        /// null status clears the entry.
        /// </summary>
        private void SetStatus(string relativePath, bool isDirectory, ShellItemStatus? status)
        {
            lock (_itemStatusCache)
            {
                bool refreshOverlay;

                var current = _itemStatusCache.Find(relativePath);
                var currentStatus = new StatusCount();
                if (current != null)
                {
                    currentStatus = current.Payload;
                }

                StatusCount newStatus = new StatusCount() { IsDirectory = isDirectory };
                if (status.HasValue)
                {
                    // StatusCount is a struct, so this is a copy; the trie changes only through
                    // the Payload assignment or Put below.
                    newStatus = currentStatus;
                    newStatus.IsDirectory = isDirectory;
                    newStatus.Status = status.Value;
                    // Each entry counts its own status in its counters, so a change moves one unit
                    // from the old status counter to the new one. The None counter reads 0 and
                    // ignores writes.
                    if (currentStatus.Status != newStatus.Status)
                    {
                        newStatus[currentStatus.Status]--;
                        newStatus[newStatus.Status]++;
                    }

                    if (current != null)
                    {
                        current.Payload = newStatus;
                    }
                    else
                    {
                        _itemStatusCache.Put(relativePath, newStatus);
                    }

                    // Only a change in what the shell would display triggers a refresh for this
                    // path.
                    refreshOverlay = currentStatus.ActualStatus != newStatus.ActualStatus;
                }
                else
                {
                    if (current != null)
                    {
                        current.Remove();
                    }
                    // A cleared path is always refreshed, because it no longer reports any status.
                    refreshOverlay = true;
                }
                // Example: a file with UpToDate 1 that is set to Error ends with UpToDate 0 and
                // Error 1, so diff is UpToDate -1 and Error +1. A parent folder with no other
                // Error or Synchronizing items then switches to showing Error. When clearing,
                // newStatus has zero counters, so diff removes all of the old counts.
                StatusCount diff = newStatus - currentStatus;

                if (refreshOverlay)
                {
                    RefreshIconOverlay(relativePath, true);
                }

                // The empty path is the sync folder root, which has no parent to update.
                if (!String.IsNullOrEmpty(relativePath))
                {
                    UpdateParentStates(relativePath, diff);
                }
            }
        }

        /// <summary>
        /// When allowDefer is true and the current thread is deferring, the path is queued instead
        /// of sent.
        /// </summary>
        private void RefreshIconOverlay(string relativePath, bool allowDefer)
        {
            if (allowDefer && _deferRefresh.Value)
            {
                _deferredRefreshList.Value.Add(relativePath);
                return;
            }

            string path;
            // Any exception while building the absolute path drops this refresh, so it cannot
            // abort the status change that called it.
            try
            {
                path = Path.Combine(SettingsProvider.Settings.SyncFolder, relativePath);
            }
            catch (Exception)
            {
                return;
            }
            Shell.NotifyItemChanged(path);
        }

        /// <summary>
        /// Walks from relativePath up to the root. It adds diff to each ancestor that has a payload
        /// and refreshes every ancestor in the shell, whether or not it has an entry. Example: for
        /// a/b/c.txt it visits a/b, then a, then the empty root path, and stops. It expects the
        /// trie lock to be held, as SetStatus and UpdatePath do.
        /// </summary>
        private void UpdateParentStates(string relativePath, StatusCount diff)
        {
            while (!String.IsNullOrEmpty(relativePath))
            {
                // An invalid path ends the walk, so ancestors above it keep their counts.
                if (!PathHelper.IsPathValid(relativePath))
                {
                    return;
                }

                // A top-level path has no directory name, so it maps to the empty root path, which
                // is the last step of the walk.
                var parent = UncheckedPath.GetDirectoryName(relativePath) ?? string.Empty;
                var current = _itemStatusCache.Find(parent);
                if (current != null && current.HasPayload)
                {
                    current.Payload += diff;
                }

                RefreshIconOverlay(parent, true);
                relativePath = parent;
            }
        }

        /// <summary>
        /// Every handler is registered before StartIpc, because requests can arrive right after it.
        /// </summary>
        private void InitIpcServer()
        {
            _ipcRequestHandlers[typeof(SettingsRequest)] = HandleSettingsRequest;
            _ipcRequestHandlers[typeof(AccessLinkRequest)] = HandleAccessLinkRequest;
            _ipcRequestHandlers[typeof(EmailShareRequest)] = HandleEmailShareRequest;
            _ipcRequestHandlers[typeof(LinkShareRequest)] = HandleLinkShareRequest;
            _ipcRequestHandlers[typeof(AddItemsRequest)] = HandleAddItemsRequest;
            _ipcRequestHandlers[typeof(ImportMediaRequest)] = HandleImportMediaRequest;
            _ipcRequestHandlers[typeof(ItemStatusRequest)] = HandleItemStatusRequest;
            _ipcRequestHandlers[typeof(AvailableMenuItemsRequest)] = HandleMenuItemsRequest;

            Shell.RequestReceived += IpcServerRequestReceived;
            Shell.StartIpc();
        }

        /// <summary>
        /// The request is dropped without a response when no user is logged in, when it is null, or
        /// when no handler matches its exact runtime type. Subclasses are not matched.
        /// </summary>
        private void IpcServerRequestReceived(object sender, IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            object request = e.Request;
            if (request == null)
            {
                return;
            }

            Action<IpcRequestEventArgs> handler;
            if (!_ipcRequestHandlers.TryGetValue(request.GetType(), out handler))
            {
                return;
            }

            // A handler exception is logged and swallowed, so the IPC event never sees it, and the
            // response stays as the handler left it.
            try
            {
                handler(e);
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("Error processing IPC request of type {0}", request.GetType()), ex);
            }
        }

        /// <summary>
        /// Gives the shell side the product name, the sync folder, the icon path (the executable
        /// when there is no icon path) and this process's id.
        /// </summary>
        private static void HandleSettingsRequest(IpcRequestEventArgs e)
        {
            e.Response = new SettingsResponse(
                SoftwareInfo.ProductName,
                SettingsProvider.Settings.SyncFolder,
                Shell.IconPath ?? SoftwareInfo.ExecutablePath,
                Process.GetCurrentProcess().Id);
            e.Handled = true;
        }

        private static void HandleAddItemsRequest(IpcRequestEventArgs e)
        {
            // Each handler repeats the login check and the type cast that the dispatcher already
            // did.
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            var request = e.Request as AddItemsRequest;
            if (request == null)
            {
                return;
            }

            // The response reports success with no error message as soon as the import call
            // returns; if the call throws, no response is set.
            FileImportManager.ImportSpecificItems(request.Paths);

            e.Response = new AddItemsResponse(true, null);
            e.Handled = true;
        }

        /// <summary>
        /// The shell gets a response only when a link was produced, but the messenger is told in
        /// both cases, with a null link on failure.
        /// </summary>
        private void HandleAccessLinkRequest(IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            var request = e.Request as AccessLinkRequest;
            if (request == null)
            {
                return;
            }

            string link = SyncService.GetAccessLink(request.FileName);
            if (link != null)
            {
                e.Response = new AccessLinkResponse(link);
                e.Handled = true;
            }

            var name = Path.GetFileName(request.FileName);
            Messenger.Default.Post(this, new AccessLinkEventArgs(name, link));
        }

        private void HandleEmailShareRequest(IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            var request = e.Request as EmailShareRequest;
            if (request == null)
            {
                return;
            }

            // Each selected path is made relative to the sync folder and looked up in the sync
            // database; paths with no database item are dropped.
            var db = DbFactory.GetSyncDatabase();
            var syncFolder = SettingsProvider.Settings.SyncFolder;
            var items = request.Files
                .Select(path => (path, relativePath: PathHelper.GetRelativePath(path, syncFolder)))
                .Select(a => new { a.path, item = db.Items.GetByPath(a.relativePath) })
                .Where(a => a.item != null)
                .Select(a => a.item)
                .ToList();
            // When no selected path has a known item, no response is set and nothing is posted.
            if (items.Count == 0)
            {
                return;
            }

            // The response carries no data; the sharing itself is left to whoever receives the
            // posted message.
            e.Response = new EmailShareResponse();
            e.Handled = true;

            Messenger.Default.Post(this, new EmailShareRequestEventArgs(items));
        }

        private void HandleLinkShareRequest(IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            var request = e.Request as LinkShareRequest;
            if (request == null)
            {
                return;
            }

            // An empty selection gets no response.
            if (request.Files.Count == 0)
            {
                return;
            }

            // As with access links, the response depends on getting a non-null link, while the
            // message is posted either way. It names the single file, or uses a localized phrase
            // when there are several.
            var link = SyncService.ShareByLink(request.Files);
            if (link != null)
            {
                e.Response = new LinkShareResponse(link);
                e.Handled = true;
            }

            var name = request.Files.Count == 1 ? Path.GetFileName(request.Files[0]) : LocalizedStrings.TheseFiles;
            Messenger.Default.Post(this, new AccessLinkEventArgs(name, link));
        }

        private void HandleItemStatusRequest(IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            // With overlays disabled the request is left unhandled, so the shell gets no status at
            // all rather than None.
            if (SettingsProvider.Settings.DisableOverlays)
            {
                return;
            }

            var request = e.Request as ItemStatusRequest;
            if (request == null)
            {
                return;
            }

            var root = SettingsProvider.Settings.SyncFolder;
            // Paths outside the sync folder, and paths with no cached status, are answered with
            // None.
            if (PathHelper.IsDescendantOf(request.Path, root))
            {
                // GetStatus takes no lock itself, so the lookup runs under the trie lock here.
                lock (_itemStatusCache)
                {
                    var rel = PathHelper.GetRelativePath(request.Path, root);
                    var status = GetStatus(rel);
                    if (status.HasValue)
                    {
                        e.Response = new ItemStatusResponse(status.Value);
                        e.Handled = true;
                        return;
                    }
                }
            }

            e.Response = new ItemStatusResponse(ShellItemStatus.None);
            e.Handled = true;
        }

        /// <summary>
        /// Returns the displayed status of a cached entry, or null when the trie has no node for
        /// the path or the node has no payload. The caller must hold the trie lock.
        /// </summary>
        internal ShellItemStatus? GetStatus(string relativePath)
        {
            var current = _itemStatusCache.Find(relativePath);
            if (current != null && current.HasPayload)
            {
                return current.Payload.ActualStatus;
            }

            return null;
        }

        private static void HandleImportMediaRequest(IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            var request = e.Request as ImportMediaRequest;
            if (request == null)
            {
                return;
            }

            // Only the first path is used, cut down to its root, so the import starts from the
            // device root and not from the selected items.
            string deviceRoot = request.Paths.FirstOrDefault();
            if (deviceRoot.IsNullOrEmpty())
            {
                return;
            }

            deviceRoot = Path.GetPathRoot(deviceRoot);

            FileImportManager.ImportMediaFromDevice(deviceRoot);

            e.Response = new ImportMediaResponse(true, null);
            e.Handled = true;
        }

        /// <summary>
        /// Share buttons are offered only when every file is inside the sync folder, at least one
        /// has a database item, and none of those items is a shared folder or inside one. The add
        /// button is offered only when no file is inside the sync folder or equal to it. Example:
        /// with sync folder S, selecting S\a.txt and D\b.txt offers neither, so the response is
        /// None.
        /// </summary>
        private static void HandleMenuItemsRequest(IpcRequestEventArgs e)
        {
            if (!SyncService.IsLoggedIn)
            {
                return;
            }

            var request = e.Request as AvailableMenuItemsRequest;
            if (request == null)
            {
                return;
            }

            // An empty selection, or one whose first entry is null, gets no response.
            if (request.Files.FirstOrDefault() == null)
            {
                return;
            }

            AvailableMenuItems items = AvailableMenuItems.None;
            var syncFolder = SettingsProvider.Settings.SyncFolder;

            if (request.Files.All(f => f.IsDescendantOf(syncFolder)))
            {
                var db = DbFactory.GetSyncDatabase();
                var shareableItems = request.Files
                    .Select(path => (path, relativePath: PathHelper.GetRelativePath(path, syncFolder)))
                    .Select(a => new { a.path, item = db.Items.GetByPath(a.relativePath) })
                    .Where(a => a.item != null)
                    .Select(a => a.item)
                    .ToArray();
                if (shareableItems.Any())
                {
                    if (shareableItems.Any(item => item.IsSharedFolder || item.IsSharedFolderChild) == false)
                    {
                        items |= AvailableMenuItems.ShowShareByEmailButton;
                        items |= AvailableMenuItems.ShowShareLinkButton;
                    }
                }
            }

            if (request.Files.Any(f => f.IsDescendantOf(syncFolder) || f.IsSamePathAs(syncFolder)) == false)
            {
                items |= AvailableMenuItems.ShowAddItemsButton;
            }

            e.Response = new AvailableMenuItemsResponse(items);
            e.Handled = true;
        }

        public void Dispose()
        {
            Shell.StopIpc();
        }

        /// <summary>
        /// Maps the item's sync state to a shell status. States other than Error, Ignored and
        /// Synchronized leave the cache untouched rather than clearing the entry.
        /// </summary>
        public void SetStatus(SyncItem item)
        {
            ShellItemStatus? status = null;

            switch (item.State)
            {
                case ItemState.Error:
                    status = ShellItemStatus.Error;
                    break;
                case ItemState.Ignored:
                    status = ShellItemStatus.Ignored;
                    break;
                case ItemState.Synchronized:
                    status = ShellItemStatus.UpToDate;
                    break;
            }

            if (status.HasValue)
            {
                SetStatus(item.RelativePath, item.IsDirectory, status);
            }
        }

        /// <summary>
        /// Moves a cached entry and its counts from oldRelativePath to relativePath. If the old
        /// path has no entry, nothing changes, including any entry already at the new path.
        /// </summary>
        public void UpdatePath(string oldRelativePath, string relativePath)
        {
            _log.DebugFormat("Updating path for '{0}' to '{1}'", oldRelativePath, relativePath);
            lock (_itemStatusCache)
            {
                #region Update cache
                var cache = _itemStatusCache.Find(oldRelativePath);
                if (cache == null)
                {
                    return;
                }

                var parent = Path.GetDirectoryName(oldRelativePath);
                var newParent = Path.GetDirectoryName(relativePath);
                // Looked up before the rename or move, so that its counts can be taken out of the
                // new path's ancestors below.
                var existingEntry = _itemStatusCache.Find(relativePath);
                // The same parent directory means a rename of the node; otherwise the node is
                // moved under the new parent.
                if (PathHelper.IsSamePathAs(parent, newParent))
                {
                    var newName = Path.GetFileName(relativePath);
                    cache.Rename(newName);
                }
                else
                {
                    _itemStatusCache.Move(cache, newParent);
                }

                // Counts of an entry already at the destination are taken out of the new path's
                // ancestors.
                if (existingEntry != null)
                {
                    UpdateParentStates(relativePath, -existingEntry.Payload);
                }

                // The moved counts leave the old ancestors and join the new ones; an ancestor
                // shared by both paths gets both changes and nets zero.
                UpdateParentStates(oldRelativePath, -cache.Payload);
                UpdateParentStates(relativePath, cache.Payload);
                #endregion
            }
        }

        /// <summary>
        /// Rebuilds the cache from a full list of items. The clear and each SetStatus take the lock
        /// separately, so lookups on other threads can see a partly built cache in the meantime.
        /// Refreshes are deferred, collapsed to topmost paths, and sent when the using block ends.
        /// </summary>
        public void InitItemsStatusCache(IEnumerable<SyncItem> items)
        {
            lock (_itemStatusCache)
            {
                _itemStatusCache.Clear();
            }
            using (DeferRefreshIcons())
            {
                foreach (var item in items)
                {
                    ShellItemStatus? status = null;

                    // Unlike SetStatus(SyncItem), state None is stored here as status None; any
                    // other unlisted state skips the item.
                    switch (item.State)
                    {
                        case ItemState.None:
                            status = ShellItemStatus.None;
                            break;
                        case ItemState.Error:
                            status = ShellItemStatus.Error;
                            break;
                        case ItemState.Ignored:
                            status = ShellItemStatus.Ignored;
                            break;
                        case ItemState.Synchronized:
                            status = ShellItemStatus.UpToDate;
                            break;
                        default:
                            continue;
                    }

                    SetStatus(item.RelativePath, item.IsDirectory, status);
                }
            }
        }

        /// <summary>
        /// Per-path payload holding the path's own Status, whether it is a directory, and
        /// per-status counters summed over the path and the entries beneath it. It is a struct, so
        /// every read from the trie is a copy and changes must be written back.
        /// </summary>
        [DebuggerDisplay("{Status} ({ActualStatus}) - U:{UpToDate}, S:{Synchronizing}, E:{Error}, I:{Ignored}")]
        private struct StatusCount
        {
            public bool IsDirectory { get; set; }

            public ShellItemStatus Status { get; set; }

            /// <summary>
            /// Maps a status to its counter; None reads as 0 and ignores writes, and any other
            /// value throws.
            /// </summary>
            public int this[ShellItemStatus status]
            {
                get
                {
                    switch (status)
                    {
                        case ShellItemStatus.UpToDate:
                            return UpToDate;

                        case ShellItemStatus.Synchronizing:
                            return Synchronizing;

                        case ShellItemStatus.Error:
                            return Error;

                        case ShellItemStatus.Ignored:
                            return Ignored;

                        case ShellItemStatus.None:
                            return 0;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(status));
                    }
                }

                set
                {
                    switch (status)
                    {
                        case ShellItemStatus.UpToDate:
                            UpToDate = value;
                            return;

                        case ShellItemStatus.Synchronizing:
                            Synchronizing = value;
                            return;

                        case ShellItemStatus.Error:
                            Error = value;
                            break;

                        case ShellItemStatus.Ignored:
                            Ignored = value;
                            break;

                        case ShellItemStatus.None:
                            return;

                        default:
                            throw new ArgumentOutOfRangeException(nameof(status));
                    }
                }
            }

            /// <summary>
            /// Subtracts counter by counter and keeps the left operand's Status and IsDirectory, so
            /// the diff built in SetStatus carries the new status.
            /// </summary>
            public static StatusCount operator -(StatusCount x, StatusCount y)
            {
                return new StatusCount
                {
                    Status = x.Status,
                    Total = x.Total - y.Total,
                    Error = x.Error - y.Error,
                    Ignored = x.Ignored - y.Ignored,
                    UpToDate = x.UpToDate - y.UpToDate,
                    Synchronizing = x.Synchronizing - y.Synchronizing,
                    IsDirectory = x.IsDirectory,
                };
            }

            /// <summary>
            /// Subtracts from a default value, so the result has default Status and IsDirectory and
            /// negated counters.
            /// </summary>
            public static StatusCount operator -(StatusCount x)
            {
                return new StatusCount() - x;
            }

            /// <summary>
            /// Adds counter by counter. Status comes from the left operand unless it is None, and
            /// IsDirectory always comes from the left, so adding a diff to a parent keeps the
            /// parent's own flags.
            /// </summary>
            public static StatusCount operator +(StatusCount x, StatusCount y)
            {
                return new StatusCount
                {
                    Status = x.Status != ShellItemStatus.None ? x.Status : y.Status,
                    Total = x.Total + y.Total,
                    Error = x.Error + y.Error,
                    Ignored = x.Ignored + y.Ignored,
                    UpToDate = x.UpToDate + y.UpToDate,
                    Synchronizing = x.Synchronizing + y.Synchronizing,
                    IsDirectory = x.IsDirectory,
                };
            }

            /// <summary>
            /// The status the shell displays. A directory with any Synchronizing count shows
            /// Synchronizing, otherwise any Error count shows Error, otherwise its own Status; a
            /// file always shows its own Status. Example: a directory with Synchronizing 0 and
            /// Error 2 shows Error.
            /// </summary>
            public ShellItemStatus ActualStatus
            {
                get
                {
                    if (IsDirectory)
                    {
                        if (Synchronizing > 0)
                        {
                            return ShellItemStatus.Synchronizing;
                        }
                        if (Error > 0)
                        {
                            return ShellItemStatus.Error;
                        }
                    }

                    return Status;
                }
            }

            /// <summary>
            /// Carried through the operators; SetStatus does not change it.
            /// </summary>
            private int Total { get; set; }

            private int Error { get; set; }

            private int Ignored { get; set; }

            private int UpToDate { get; set; }

            private int Synchronizing { get; set; }
        }

        /// <summary>
        /// Holds only topmost paths: a path equal to a stored entry or below one is not added, and
        /// adding a path removes the stored entries below it. Example: adding a/b, then a/b/c, then
        /// a leaves only a.
        /// </summary>
        private class RootPathCollection : ICollection<string>
        {
            private readonly List<string> _entries = new List<string>();

            public IEnumerator<string> GetEnumerator()
            {
                return _entries.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(string item)
            {
                if (_entries.FirstOrDefault(s => s.IsAncestorOf(item) || s.IsSamePathAs(item)) != null)
                {
                    return;
                }

                _entries.RemoveAll(s => s.IsDescendantOf(item));
                _entries.Add(item);
            }

            public void Clear()
            {
                _entries.Clear();
            }

            public bool Contains(string item)
            {
                // Uses LINQ Contains with the path comparer, so matching follows PathHelper's
                // rules and not plain string equality.
                return this.Contains(item, PathHelper.PathComparer);
            }

            public void CopyTo(string[] array, int arrayIndex)
            {
                _entries.CopyTo(array, arrayIndex);
            }

            public bool Remove(string item)
            {
                // Removes every entry naming the same path and reports whether any was removed.
                return _entries.RemoveAll(s => s.IsSamePathAs(item)) > 0;
            }

            public int Count => _entries.Count;

            public bool IsReadOnly => false;
        }
    }
}
