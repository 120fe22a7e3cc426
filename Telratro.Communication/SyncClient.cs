using log4net;
using Newtonsoft.Json;
using Telratro.Communication.DTO;
using Telratro.Communication.Json;
using Telratro.Core;
using Telratro.Core.Business;
using Telratro.Core.Communication;
using Telratro.Core.Exceptions;
using Telratro.Core.FileSystem;
using Telratro.Core.Messages;
using Telratro.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using static Telratro.Core.Services;

namespace Telratro.Communication
{
	/// <summary>
	/// REST client of the storage server: JSON over HttpWebRequest, Basic authentication, the device id
	/// and language on every call, the proxy and the transfer limits from the settings. Errors come back
	/// as an HTTP status plus X-Error-Code and become the Core exceptions; a network failure becomes
	/// ConnectionLostException and the ConnectionLost event. Server changes are long-polled.
	/// </summary>
	public class SyncClient : ISyncClient
	{
		#region Fields

		private static readonly ILog _log = LogManager.GetLogger(typeof(SyncClient));

		/// <summary>
		/// Code of this application for client/update and client/download.
		/// </summary>
		private const string AppCode = "windows";

		private const int BufferSize = 64 * 1024;

		private readonly JsonSerializerSettings _jsonSettings;
		private readonly object _settingsLock = new object();
		private Uri _serverUri;
		private IWebProxy _proxy;
		private int? _uploadLimitKbs;
		private int? _downloadLimitKbs;
		private string _language;

		private volatile NetworkCredential _credentials;
		private volatile bool _loggedIn;
		private volatile bool _connectionLost;
		private volatile bool _transfersCancelled;
		private volatile HttpWebRequest _currentTransfer;

		private readonly ManualResetEvent _stopListening = new ManualResetEvent(true);
		private Thread _listenThread;
		private volatile HttpWebRequest _pollRequest;
		private long _lastChangeId;

		#endregion

		#region Constructors

		public SyncClient()
		{
			BasicAuthenticationModule.ReplaceDefault();
			_jsonSettings = new JsonSerializerSettings
			                {
			                	Converters = { new FailSafeStringEnumConverter() },
			                	DateTimeZoneHandling = DateTimeZoneHandling.Utc,
			                	NullValueHandling = NullValueHandling.Include
			                };
			DeviceId = CreateDeviceId();
			RequestTimeout = TimeSpan.FromSeconds(60);
			LongPollTimeout = TimeSpan.FromMinutes(3);
			RetryDelay = TimeSpan.FromSeconds(10);
		}

		#endregion

		#region Events

		public event EventHandler<DirectoryChangedEventArgs> DirectoryChanged;
		public event EventHandler DeviceDissociated;
		public event EventHandler PasswordChanged;
		public event EventHandler PaymentDefault;
		public event EventHandler ConnectionLost;
		public event EventHandler ConnectionRestored;

		#endregion

		#region Properties

		/// <summary>
		/// Sent as X-DeviceId: one value per machine and user.
		/// </summary>
		public string DeviceId { get; }

		/// <summary>
		/// Timeout of an ordinary call.
		/// </summary>
		public TimeSpan RequestTimeout { get; set; }

		/// <summary>
		/// How long a long-poll of account/modification may stay open; longer than the server holds it.
		/// </summary>
		public TimeSpan LongPollTimeout { get; set; }

		/// <summary>
		/// Wait of the listener after a failed long-poll before it probes the server again.
		/// </summary>
		public TimeSpan RetryDelay { get; set; }

		#endregion

		#region Account

		/// <summary>
		/// Validates the credentials (authentication/validate), then reads the configuration. When
		/// interactive, a proxy asking for credentials (407) makes the user be prompted for them.
		/// </summary>
		public AccountInfo Login(string email, string password, bool interactive)
		{
			_log.InfoFormat("Logging in as '{0}'", email);
			_loggedIn = false;
			_credentials = new NetworkCredential(email, password);
			try
			{
				for (bool retry = false; ; retry = true)
				{
					try
					{
						Call("GET", RestRequests.ValidateAccount);
						break;
					}
					catch (ServerException ex) when (ex.Status == HttpStatusCode.ProxyAuthenticationRequired && interactive && PromptProxyCredentials(retry))
					{
					}
				}
				var info = GetAccountInfo();
				Interlocked.Exchange(ref _lastChangeId, info.LastChangeId);
				_loggedIn = true;
				return info;
			}
			catch (Exception)
			{
				_credentials = null;
				throw;
			}
		}

		public AccountInfo GetAccountInfo()
		{
			var config = Call<ConfigDTO>("GET", RestRequests.Config);
			return new AccountInfo
			       {
			       	UserId = config.UserId,
			       	RootItemId = config.RootItemId,
			       	LastChangeId = config.LastChangeId,
			       	UserName = config.UserName,
			       	UserMail = config.UserMail,
			       	SecurityType = config.SecurityType,
			       	PaymentRequired = config.PaymentRequired,
			       	FileSizeLimits = config.FileSizeLimits == null
			       	                 	? new FileSizeLimits { ByType = new FileTypeSizeLimit[0] }
			       	                 	: new FileSizeLimits
			       	                 	  {
			       	                 	  	DefaultMaxFileSize = config.FileSizeLimits.DefaultMaxFileSize,
			       	                 	  	ByType = (config.FileSizeLimits.ByType ?? new FileTypeSizeLimitDTO[0])
			       	                 	  		.Select(l => new FileTypeSizeLimit { MaxFileSize = l.MaxFileSize, Extensions = l.Extensions ?? new string[0] })
			       	                 	  		.ToList()
			       	                 	  },
			       	MaxSpace = config.MaxSpace,
			       	UsedSpace = config.UsedSpace,
			       	RecycleBinSize = config.RecycleBinSize,
			       	IsRecycleBinEnabled = config.IsRecycleBinEnabled,
			       	RecycleBinAlreadyUsed = config.RecycleBinAlreadyUsed
			       };
		}

		public Account GetAccount()
		{
			Call<AccountDTO>("GET", RestRequests.Account);
			return new Account();
		}

		/// <summary>
		/// Forgets the credentials and stops listening; the server keeps no session.
		/// </summary>
		public void Logout()
		{
			StopListeningToServerChanges();
			_loggedIn = false;
			_credentials = null;
		}

		public void CreateAccount(AccountCreationInfo info)
		{
			var result = Call<AccountCreationResultDTO>("POST", RestRequests.CreateAccount,
				new AccountCreationInformationsDTO
				{
					LastName = info.LastName,
					FirstName = info.FirstName,
					Email = info.Email,
					Company = info.Company,
					Password = info.Password,
					AccountType = info.AccountType,
					LineOfBusiness = info.LineOfBusiness
				}, authenticate: false);
			_log.InfoFormat("Account {0} created", result.AccountId);
		}

		public void SetAccountSecurity(SecurityType securityType, string passPhrase)
		{
			Call("PUT", RestRequests.AccountSecurity, new AccountSecurityDTO { SecurityType = securityType, PassPhrase = passPhrase });
		}

		public void SetPassPhrase(string passPhrase)
		{
			Call("POST", RestRequests.AccountSecurity, new AccountPassPhraseDTO { PassPhrase = passPhrase });
		}

		/// <summary>
		/// Bans this device (X-DeviceId) from the account.
		/// </summary>
		public void UnlinkDevice()
		{
			Call("POST", RestRequests.BanDevice);
		}

		public string GetWebAccessUrl()
		{
			return Call<WebAccessDTO>("GET", RestRequests.AuthenticationToken).AccessUrl;
		}

		/// <summary>
		/// The URI comes from AccountNotConfirmedException and is relative to the server URI.
		/// </summary>
		public void ResendValidationEmail(string relativeUri)
		{
			Send(CreateRequest("POST", new Uri(ServerUri, relativeUri), false), null, null).Close();
		}

		public StorageInfo GetStorageInfo()
		{
			var quota = Call<QuotaDTO>("GET", RestRequests.Quota);
			return new StorageInfo { MaxSpace = quota.MaxSpace, UsedSpace = quota.UsedSpace, RecycleBinSize = quota.RecycleBinSize };
		}

		public void EmptyRecycleBin()
		{
			Call("DELETE", RestRequests.RecycleBin);
		}

		#endregion

		#region Items

		public IEnumerable<SyncItem> GetItems(long parentId)
		{
			return Call<List<ItemDTO>>("GET", RestRequests.GetItems.Replace("{parentId}", parentId.ToString())).Select(ToSyncItem).ToList();
		}

		/// <summary>
		/// The folders from below the root down to the item, the item last.
		/// </summary>
		public IList<SyncItem> GetLogicalPath(long id)
		{
			return Call<List<ItemDTO>>("GET", RestRequests.GetLogicalPath.Replace("{id}", id.ToString())).Select(ToSyncItem).ToList();
		}

		/// <summary>
		/// Creates the folder item.Name under item.ParentId and sets the item's id and date from the answer.
		/// </summary>
		public void CreateFolder(SyncItem item)
		{
			var request = CreateRequest("POST", RestRequests.CreateFolder.Replace("{parentId}", item.ParentId.ToString()));
			request.Headers[RestHeaders.ModificationDate] = item.ModificationDateUtc.ToUniversalTime().ToString("o");
			var dto = Read<ItemDTO>(Send(request, new FolderCreationDTO { Name = item.Name }, RestContentTypes.ApplicationJson));
			item.Id = dto.Id;
			item.ModificationDateUtc = dto.ModificationDateUtc;
		}

		/// <summary>
		/// Sends the file's bytes under item.ParentId with the name and date in headers; the item takes
		/// the id, date and hashes the server answers (an overwrite may get a new id).
		/// </summary>
		public void UploadItem(SyncItem item, IFileItem file, Core.IProgress<double?> progress)
		{
			using (var source = file.OpenRead())
			{
				CheckTransfersEnabled(null);
				var request = CreateRequest("POST", RestRequests.UploadItem.Replace("{parentId}", item.ParentId.ToString()));
				request.ContentType = "application/octet-stream";
				request.ContentLength = source.Length;
				request.AllowWriteStreamBuffering = false;
				request.Headers[RestHeaders.ContentDisposition] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(item.Name);
				request.Headers[RestHeaders.ModificationDate] = item.ModificationDateUtc.ToUniversalTime().ToString("o");
				_currentTransfer = request;
				try
				{
					ItemDTO dto = Read<ItemDTO>(Transmit(request, stream => Copy(request, source, stream, false, source.Length, _uploadLimitKbs, progress), source.Length));
					item.Id = dto.Id;
					item.ModificationDateUtc = dto.ModificationDateUtc;
					item.Size = dto.Size;
					item.MD5 = dto.MD5;
					item.SHA1 = dto.SHA1;
				}
				finally
				{
					_currentTransfer = null;
				}
			}
		}

		public void DownloadItem(SyncItem item, IFileItem target, Core.IProgress<double?> progress)
		{
			CheckTransfersEnabled(null);
			var request = CreateRequest("GET", RestRequests.DownloadItem.Replace("{id}", item.Id.ToString()));
			_currentTransfer = request;
			try
			{
				Download(request, target, progress);
			}
			finally
			{
				_currentTransfer = null;
			}
		}

		/// <summary>
		/// Cancels the running transfer and refuses new ones with TransferCancelledException until
		/// ResumeTransfers.
		/// </summary>
		public void CancelCurrentTransfer()
		{
			_transfersCancelled = true;
			_currentTransfer?.Abort();
		}

		public void ResumeTransfers()
		{
			_transfersCancelled = false;
		}

		public void DeleteItem(long id)
		{
			Call("DELETE", RestRequests.DeleteItem.Replace("{id}", id.ToString()));
		}

		public void RenameItem(SyncItem item)
		{
			var dto = Call<ItemDTO>("PUT", RestRequests.RenameItem.Replace("{id}", item.Id.ToString()), new { name = item.Name }, RestContentTypes.Rename);
			item.ModificationDateUtc = dto.ModificationDateUtc;
		}

		/// <summary>
		/// Moves the item under item.ParentId, with its name (a move may rename too).
		/// </summary>
		public void MoveItem(SyncItem item)
		{
			var dto = Call<ItemDTO>("PUT", RestRequests.MoveItem.Replace("{id}", item.Id.ToString()), new { parentId = item.ParentId, name = item.Name }, RestContentTypes.Move);
			item.ModificationDateUtc = dto.ModificationDateUtc;
		}

		#endregion

		#region Sharing and messages

		public string GetAccessLink(long id)
		{
			return Call<AccessLinkDTO>("POST", RestRequests.GetAccessLink.Replace("{id}", id.ToString()), new object(), RestContentTypes.AccessLink).Url;
		}

		/// <summary>
		/// One link for all the items; null when there is none.
		/// </summary>
		public string ShareByLink(IEnumerable<long> itemIds)
		{
			var ids = itemIds.ToList();
			if (ids.Count == 0)
			{
				return null;
			}
			return Call<AccessLinkDTO>("POST", RestRequests.ShareByLink, new LinkShareCreationDTO { ItemIds = ids }, RestContentTypes.LinkShare).Url;
		}

		public void ShareByEmail(EmailShareCreationInfo info)
		{
			Call("POST", RestRequests.ShareByEmail, new EmailShareCreationDTO
			                                        {
			                                        	ItemIds = info.ItemIds,
			                                        	IsWritable = info.IsWritable,
			                                        	IsSecured = info.IsSecured,
			                                        	Title = info.Title,
			                                        	Body = info.Body,
			                                        	Password = info.Password,
			                                        	Notify = info.Notify,
			                                        	Recipients = info.Recipients.Select(r => new ShareRecipientDTO { Email = r.Email, FirstName = r.FirstName, LastName = r.LastName }).ToList()
			                                        });
		}

		public IList<Contact> SearchContacts(string searchText)
		{
			return Call<List<ContactDTO>>("GET", RestRequests.SearchContacts.Replace("{searchText}", Uri.EscapeDataString(searchText ?? "")))
				.Select(c => new Contact { Email = c.Email, FirstName = c.FirstName, LastName = c.LastName })
				.ToList();
		}

		public void SendToFriend(string email, string message)
		{
			Call("POST", RestRequests.SendToFriend, new SendToFriendDTO { Address = email, Body = message });
		}

		/// <summary>
		/// The next unread notification, null when there is none (204).
		/// </summary>
		public CrmNotification GetCrmNotification()
		{
			var dto = Call<CrmNotificationDTO>("GET", RestRequests.GetNotification);
			return dto == null ? null : new CrmNotification { Id = dto.Id, Message = dto.Message };
		}

		public void MarkCrmNotificationAsRead(int id)
		{
			Call("PUT", RestRequests.PutNotification.Replace("{id}", id.ToString()));
		}

		#endregion

		#region Changes

		public IEnumerable<ServerDirectoryChange> GetChangesSince(long changeId)
		{
			return GetChanges(CreateRequest("GET", ModificationsPath(changeId, true)));
		}

		/// <summary>
		/// Starts the long-poll of account/modification (nowait=false) on a background thread; each
		/// answer with changes raises DirectoryChanged, and the changes count as seen once a handler set
		/// Handled.
		/// </summary>
		public void StartListeningToServerChanges()
		{
			lock (_stopListening)
			{
				if (_listenThread != null)
				{
					return;
				}
				_stopListening.Reset();
				_listenThread = new Thread(Listen) { IsBackground = true, Name = "Server changes" };
				_listenThread.Start();
			}
		}

		public void StopListeningToServerChanges()
		{
			Thread thread;
			lock (_stopListening)
			{
				thread = _listenThread;
				_listenThread = null;
				_stopListening.Set();
				_pollRequest?.Abort();
			}
			if (thread != null && thread != Thread.CurrentThread)
			{
				thread.Join(TimeSpan.FromSeconds(10));
			}
		}

		private void Listen()
		{
			_log.Debug("Listening to server changes");
			while (!_stopListening.WaitOne(0))
			{
				try
				{
					var request = CreateRequest("GET", ModificationsPath(Interlocked.Read(ref _lastChangeId), false));
					request.Timeout = (int)LongPollTimeout.TotalMilliseconds;
					_pollRequest = request;
					if (_stopListening.WaitOne(0))
					{
						break;
					}
					var changes = GetChanges(request);
					if (changes.Count > 0)
					{
						var args = new DirectoryChangedEventArgs(changes);
						DirectoryChanged?.Invoke(this, args);
						if (args.Handled)
						{
							Interlocked.Exchange(ref _lastChangeId, changes.Max(c => c.Id));
						}
						else
						{
							_stopListening.WaitOne(RetryDelay);
						}
					}
				}
				catch (Exception ex)
				{
					if (_stopListening.WaitOne(0))
					{
						break;
					}
					_log.Warn("Listening to server changes failed, retrying", ex);
					// After a failure the server is probed with noop until it answers.
					while (!_stopListening.WaitOne(RetryDelay))
					{
						try
						{
							Call("GET", RestRequests.Noop, authenticate: false);
							break;
						}
						catch (Exception probeEx)
						{
							_log.Debug("Server still unreachable", probeEx);
						}
					}
				}
				finally
				{
					_pollRequest = null;
				}
			}
			_log.Debug("Stopped listening to server changes");
		}

		private static string ModificationsPath(long changeId, bool noWait)
		{
			return RestRequests.ModificationsSince.Replace("{changeId}", changeId.ToString()).Replace("{noWait}", noWait ? "true" : "false");
		}

		private IList<ServerDirectoryChange> GetChanges(HttpWebRequest request)
		{
			return (Read<List<DirectoryChangeDTO>>(Send(request, null, null)) ?? new List<DirectoryChangeDTO>())
				.Select(c => new ServerDirectoryChange { Id = c.Id, ItemId = c.ItemId, Path = c.Path, Recurse = c.Recurse })
				.ToList();
		}

		#endregion

		#region Settings, proxy and updates

		/// <summary>
		/// Reads the server URI, proxy, transfer limits and language from the settings again.
		/// </summary>
		public void NotifySettingsChanged()
		{
			lock (_settingsLock)
			{
				_serverUri = null;
			}
		}

		/// <summary>
		/// Asks the server's test call through the given proxy; false when that fails.
		/// </summary>
		public bool CheckProxy(string hostName, int port, string userName, string password, string domain)
		{
			try
			{
				var request = CreateRequest("GET", RestRequests.Test, false);
				request.Proxy = new ExplicitProxy(new Uri("http://" + hostName + ":" + port + "/"),
					userName.IsNullOrEmpty() ? null : new NetworkCredential(userName, password, domain));
				using (var response = (HttpWebResponse)request.GetResponseWithTimeout())
				using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					var result = JsonConvert.DeserializeObject<TestResultDTO>(reader.ReadToEnd(), _jsonSettings);
					return result != null && !result.Result.IsNullOrEmpty();
				}
			}
			catch (Exception ex)
			{
				_log.Warn(string.Format("Proxy {0}:{1} check failed", hostName, port), ex);
				return false;
			}
		}

		/// <summary>
		/// Asks the user for the proxy credentials (ProxyCredentialsPromptEventArgs) and saves them;
		/// false when the prompt was cancelled.
		/// </summary>
		private bool PromptProxyCredentials(bool error)
		{
			var proxy = SettingsProvider.Settings.Proxy;
			var args = new ProxyCredentialsPromptEventArgs { UserName = proxy.UserName, Password = proxy.Password, Domain = proxy.Domain, Error = error };
			Messenger.Default.Post(this, args);
			if (!args.Handled)
			{
				return false;
			}
			proxy.UserName = args.UserName;
			proxy.Password = args.Password;
			proxy.Domain = args.Domain;
			SettingsProvider.SaveSettings();
			NotifySettingsChanged();
			return true;
		}

		/// <summary>
		/// Asks for a version newer than this one; null when there is none. Works before login.
		/// </summary>
		public SoftwareUpdateInfo CheckUpdate()
		{
			var dto = Call<ClientUpdateDTO>("GET", UpdatePath(RestRequests.CheckUpdate, SoftwareInfo.Version.ToString()), authenticate: false);
			return dto == null || !dto.Available ? null : new SoftwareUpdateInfo { Version = dto.Version, ForceUpdate = dto.ForceUpdate };
		}

		public void DownloadUpdate(string version, IFileItem target)
		{
			var progress = new TransferProgress();
			progress.ProgressChanged += (sender, value) => Messenger.Default.Post(this, new UpdateDownloadProgressEventArgs());
			Download(CreateRequest("GET", UpdatePath(RestRequests.DownloadUpdate, version), false), target, progress);
		}

		private static string UpdatePath(string template, string version)
		{
			return template.Replace("{AppCode}", Uri.EscapeDataString(AppCode)).Replace("{Version}", Uri.EscapeDataString(version));
		}

		/// <summary>
		/// A proxy used for every address: WebProxy never proxies a loopback server, and the check must
		/// go through the proxy.
		/// </summary>
		private class ExplicitProxy : IWebProxy
		{
			private readonly Uri _address;

			public ExplicitProxy(Uri address, ICredentials credentials)
			{
				_address = address;
				Credentials = credentials;
			}

			public ICredentials Credentials { get; set; }

			public Uri GetProxy(Uri destination)
			{
				return _address;
			}

			public bool IsBypassed(Uri host)
			{
				return false;
			}
		}

		#endregion

		#region Requests

		private Uri ServerUri
		{
			get
			{
				lock (_settingsLock)
				{
					if (_serverUri == null)
					{
						var settings = SettingsProvider.Settings;
						var proxySettings = settings.Proxy;
						_proxy = proxySettings != null && proxySettings.UseProxy && !proxySettings.HostName.IsNullOrEmpty()
							         ? new WebProxy(proxySettings.HostName, proxySettings.Port)
							           {
							           	Credentials = proxySettings.UserName.IsNullOrEmpty() ? null : new NetworkCredential(proxySettings.UserName, proxySettings.Password, proxySettings.Domain)
							           }
							         : null;
						_uploadLimitKbs = settings.UploadLimitKbs;
						_downloadLimitKbs = settings.DownloadLimitKbs;
						_language = settings.Language;
						_serverUri = new Uri(settings.ActualServerUri);
					}
					return _serverUri;
				}
			}
		}

		private HttpWebRequest CreateRequest(string method, string path, bool authenticate = true)
		{
			return CreateRequest(method, new Uri(new Uri(ServerUri, RestRequests.RestRoot), path), authenticate);
		}

		private HttpWebRequest CreateRequest(string method, Uri uri, bool authenticate)
		{
			// Reading ServerUri loads the proxy, language and limits from the settings on first use.
			_ = ServerUri;
			var request = (HttpWebRequest)WebRequest.Create(uri);
			request.Method = method;
			request.Timeout = (int)RequestTimeout.TotalMilliseconds;
			request.ReadWriteTimeout = (int)RequestTimeout.TotalMilliseconds;
			request.Proxy = _proxy;
			request.Accept = RestContentTypes.ApplicationJson;
			request.Headers[RestHeaders.DeviceId] = DeviceId;
			if (!_language.IsNullOrEmpty())
			{
				request.Headers[RestHeaders.AcceptLanguage] = _language;
			}
			var credentials = _credentials;
			if (authenticate && credentials != null)
			{
				request.Credentials = credentials;
				request.PreAuthenticate = true;
			}
			return request;
		}

		private void Call(string method, string path, object body = null, string contentType = RestContentTypes.ApplicationJson, bool authenticate = true)
		{
			Send(CreateRequest(method, path, authenticate), body, contentType).Close();
		}

		private T Call<T>(string method, string path, object body = null, string contentType = RestContentTypes.ApplicationJson, bool authenticate = true)
		{
			return Read<T>(Send(CreateRequest(method, path, authenticate), body, contentType));
		}

		private HttpWebResponse Send(HttpWebRequest request, object body, string contentType)
		{
			byte[] bytes = body == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, _jsonSettings));
			if (bytes != null)
			{
				request.ContentType = contentType;
			}
			return Transmit(request, bytes == null ? (Action<Stream>)null : stream => OnNetwork(request, () => { stream.Write(bytes, 0, bytes.Length); return 0; }), bytes?.LongLength);
		}

		/// <summary>
		/// Sends the request (writeBody fills its body) and returns the answer; an error answer is thrown
		/// as the matching Core exception, a failure to reach the server as ConnectionLostException.
		/// </summary>
		private HttpWebResponse Transmit(HttpWebRequest request, Action<Stream> writeBody, long? contentLength)
		{
			if (writeBody != null)
			{
				if (contentLength != null)
				{
					request.ContentLength = contentLength.Value;
				}
				var stream = OnNetwork(request, () => request.GetRequestStreamWithTimeout());
				try
				{
					writeBody(stream);
				}
				catch (Exception)
				{
					request.Abort();
					throw;
				}
				OnNetwork(request, () => { stream.Close(); return 0; });
			}
			else if (request.Method == "POST" || request.Method == "PUT")
			{
				request.ContentLength = 0;
			}
			try
			{
				var response = (HttpWebResponse)request.GetResponseWithTimeout();
				OnConnectionRestored();
				return response;
			}
			catch (WebException ex) when (ex.Response is HttpWebResponse response)
			{
				OnConnectionRestored();
				throw TranslateError(response, ex);
			}
			catch (WebException ex)
			{
				throw Lost(request, ex);
			}
		}

		/// <summary>
		/// Runs a step that talks to the server, turning its network failure into Lost's exception.
		/// </summary>
		private T OnNetwork<T>(HttpWebRequest request, Func<T> step)
		{
			try
			{
				return step();
			}
			catch (Exception ex) when (ex is WebException || ex is IOException || ex is ObjectDisposedException)
			{
				throw Lost(request, ex);
			}
		}

		/// <summary>
		/// A request that failed on the network: TransferCancelledException when the transfer was
		/// cancelled, otherwise ConnectionLostException (and the ConnectionLost event, unless the
		/// listener is being stopped).
		/// </summary>
		private Exception Lost(HttpWebRequest request, Exception ex)
		{
			request?.Abort();
			if (_transfersCancelled && request == _currentTransfer)
			{
				return new TransferCancelledException();
			}
			if (!(request == _pollRequest && _stopListening.WaitOne(0)))
			{
				OnConnectionLost();
			}
			return new ConnectionLostException(ex.Message, ex);
		}

		private T Read<T>(HttpWebResponse response)
		{
			using (response)
			{
				if (response.StatusCode == HttpStatusCode.NoContent)
				{
					return default(T);
				}
				var text = OnNetwork(null, () =>
				{
					using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
					{
						return reader.ReadToEnd();
					}
				});
				return JsonConvert.DeserializeObject<T>(text, _jsonSettings);
			}
		}

		private void Download(HttpWebRequest request, IFileItem target, Core.IProgress<double?> progress)
		{
			using (var response = Transmit(request, null, null))
			using (var source = response.GetResponseStream())
			using (var output = target.OpenWrite())
			{
				Copy(request, source, output, true, response.ContentLength, _downloadLimitKbs, progress);
			}
		}

		/// <summary>
		/// Copies a transfer's bytes, reporting the part done (null when the length is unknown), holding
		/// the rate under the limit in kB/s and stopping when the transfers are cancelled.
		/// </summary>
		private void Copy(HttpWebRequest request, Stream source, Stream target, bool fromServer, long length, int? limitKbs, Core.IProgress<double?> progress)
		{
			var buffer = new byte[BufferSize];
			var watch = Stopwatch.StartNew();
			long done = 0;
			while (true)
			{
				int read = fromServer ? OnNetwork(request, () => source.Read(buffer, 0, buffer.Length)) : source.Read(buffer, 0, buffer.Length);
				if (read <= 0)
				{
					break;
				}
				CheckTransfersEnabled(request);
				if (fromServer)
				{
					target.Write(buffer, 0, read);
				}
				else
				{
					OnNetwork(request, () => { target.Write(buffer, 0, read); return 0; });
				}
				done += read;
				progress?.Report(length > 0 ? (double)done / length : (double?)null);
				if (limitKbs > 0)
				{
					var due = TimeSpan.FromSeconds(done / (limitKbs.Value * 1024.0));
					if (due > watch.Elapsed)
					{
						Thread.Sleep(due - watch.Elapsed);
					}
				}
			}
			CheckTransfersEnabled(request);
		}

		private void CheckTransfersEnabled(HttpWebRequest request)
		{
			if (_transfersCancelled)
			{
				request?.Abort();
				throw new TransferCancelledException();
			}
		}

		/// <summary>
		/// The error answer as the Core exception its status and X-Error-Code stand for; raises
		/// PasswordChanged (401 once logged in), DeviceDissociated and PaymentDefault on the way.
		/// </summary>
		private Exception TranslateError(HttpWebResponse response, WebException ex)
		{
			using (response)
			{
				ErrorDTO error = null;
				try
				{
					using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
					{
						error = JsonConvert.DeserializeObject<ErrorDTO>(reader.ReadToEnd(), _jsonSettings);
					}
				}
				catch (Exception readEx)
				{
					_log.Debug("No error body", readEx);
				}
				string message = error?.Message ?? response.StatusDescription;
				Enum.TryParse(response.Headers[RestHeaders.ErrorCode] ?? error?.Code, true, out ServerExceptionCode code);
				_log.WarnFormat("{0} {1} failed: {2} {3} ({4})", response.Method, response.ResponseUri, (int)response.StatusCode, code, message);

				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					if (_loggedIn)
					{
						_loggedIn = false;
						Raise(PasswordChanged);
					}
					return new AuthenticationException(message, ParseInt(response.Headers[RestHeaders.LoginAttempts]), ParseInt(response.Headers[RestHeaders.LoginMaxAttempts]));
				}
				switch (code)
				{
					case ServerExceptionCode.AccountLocked:
						return new AccountLockedException(message);
					case ServerExceptionCode.AccountNotConfirmed:
						return new AccountNotConfirmedException(message, error?.ResendUri);
					case ServerExceptionCode.DeviceMustBeConfirmed:
						return new DeviceNotConfirmedException(message);
					case ServerExceptionCode.PaymentDefault:
						Raise(PaymentDefault);
						return new PaymentDefaultException();
					case ServerExceptionCode.DeviceDissociated:
						Raise(DeviceDissociated);
						return new DeviceDissociatedException(message);
					case ServerExceptionCode.NotFound:
						return new ItemNotFoundException(message, ex);
					case ServerExceptionCode.EntityNameAlreadyInUse:
						return new EntityNameAlreadyInUseException(message);
					case ServerExceptionCode.PermissionDenied:
						return new PermissionDeniedException(message);
					case ServerExceptionCode.StorageQuotaExceeded:
						return new StorageQuotaExceededException();
					case ServerExceptionCode.NotEnoughSpace:
					case ServerExceptionCode.FileTooLarge:
					case ServerExceptionCode.UploadedItemSizeTooLarge:
						return new NotEnoughSpaceException();
					case ServerExceptionCode.InvalidEntityName:
						return new InvalidNameException(message);
					case ServerExceptionCode.WrongPassPhrase:
						return new WrongPassphraseException(message);
					case ServerExceptionCode.PasswordRules:
						return new PasswordRulesException(message);
				}
				if (response.StatusCode == HttpStatusCode.NotFound)
				{
					return new ItemNotFoundException(message, ex);
				}
				return new ServerException(message, code, response.StatusCode, ex);
			}
		}

		private static int? ParseInt(string text)
		{
			return int.TryParse(text, out var value) ? value : (int?)null;
		}

		private void OnConnectionLost()
		{
			if (!_connectionLost)
			{
				_connectionLost = true;
				Raise(ConnectionLost);
			}
		}

		private void OnConnectionRestored()
		{
			if (_connectionLost)
			{
				_connectionLost = false;
				Raise(ConnectionRestored);
			}
		}

		/// <summary>
		/// Raised on the thread pool: the handlers log out, which stops the listener that may be the
		/// caller.
		/// </summary>
		private void Raise(EventHandler handler)
		{
			if (handler != null)
			{
				ThreadPool.QueueUserWorkItem(_ => handler(this, EventArgs.Empty));
			}
		}

		private static SyncItem ToSyncItem(ItemDTO dto)
		{
			return new SyncItem
			       {
			       	Id = dto.Id,
			       	ParentId = dto.ParentId,
			       	Name = dto.Name,
			       	Size = dto.IsDirectory ? 0 : dto.Size,
			       	IsDirectory = dto.IsDirectory,
			       	ModificationDateUtc = dto.ModificationDateUtc,
			       	MimeType = dto.MimeType,
			       	SHA1 = dto.SHA1,
			       	MD5 = dto.MD5,
			       	IsSharedFolder = dto.IsSharedFolder,
			       	IsSharedFolderChild = dto.IsSharedFolderChild,
			       	IsWritableShare = dto.IsWritableShare
			       };
		}

		/// <summary>
		/// A stable id for this machine and user: a hash of their names.
		/// </summary>
		private static string CreateDeviceId()
		{
			using (var sha1 = SHA1.Create())
			{
				var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
				return new Guid(hash.Take(16).ToArray()).ToString();
			}
		}

		#endregion
	}
}
