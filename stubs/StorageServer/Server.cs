// Stand-in for the storage server that can't be had: the REST API that Telratro.Communication's SyncClient calls, over an
// HttpListener bound to 127.0.0.1, with the data kept by Store. Errors are an HTTP status plus the
// header X-Error-Code (the ServerExceptionCode name) and a JSON body {code, entity, message}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    public class Server
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Store _store;
        private readonly int _port;
        private Thread _thread;

        public Server(int port, string dataDir)
        {
            _port = port;
            _store = new Store(dataDir);
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// How long GET account/modification with nowait=false waits for a change before answering [].
        /// </summary>
        public TimeSpan LongPollTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public Store Store => _store;

        public string BaseUri => "http://127.0.0.1:" + _port + "/";

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "StorageServer" };
            _thread.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
            lock (_store.Sync)
            {
                Monitor.PulseAll(_store.Sync);
            }
        }

        /// <summary>
        /// The query string's parameters (System.Web's parser would put the host process under
        /// System.Web's configuration).
        /// </summary>
        private static NameValueCollection ParseQuery(string query)
        {
            var result = new NameValueCollection();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                result.Add(Uri.UnescapeDataString(parts[0].Replace('+', ' ')), parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "");
            }
            return result;
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private class Call
        {
            public HttpListenerContext Context;
            public string Method;
            public string[] Segments;
            public NameValueCollection Query;
            public AccountDef Account;
            public string DeviceId;
            public HttpListenerRequest Request => Context.Request;
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                var call = new Call
                {
                    Context = context,
                    Method = context.Request.HttpMethod,
                    Query = ParseQuery(context.Request.Url.Query),
                    DeviceId = context.Request.Headers["X-DeviceId"]
                };
                int rest = path.IndexOf("/rest/", StringComparison.Ordinal);
                if (rest >= 0)
                {
                    call.Segments = path.Substring(rest + "/rest/".Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(Uri.UnescapeDataString).ToArray();
                    Route(call);
                }
                else
                {
                    call.Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    Pages(call);
                }
            }
            catch (ServerError e)
            {
                Drain(context.Request);
                response.StatusCode = e.Status;
                if (e.Code != null)
                    response.Headers["X-Error-Code"] = e.Code.ToString();
                if (e.LoginAttempts != null)
                {
                    response.Headers["X-Login-Attempts"] = e.LoginAttempts.ToString();
                    response.Headers["X-Login-Max-Attempts"] = e.MaxLoginAttempts.ToString();
                }
                if (e.Status == 401 && context.Request.Headers["Authorization"] == null)
                    response.Headers["WWW-Authenticate"] = "Basic realm=\"storage\"";
                WriteJson(response, new { code = e.Code?.ToString(), entity = e.Entity, message = e.Message, resendUri = e.ResendUri });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try
                {
                    response.StatusCode = 500;
                    response.Headers["X-Error-Code"] = ErrorCode.Other.ToString();
                    WriteJson(response, new { code = ErrorCode.Other.ToString(), entity = "Unknown", message = e.Message });
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Drain(HttpListenerRequest request)
        {
            try
            {
                request.InputStream.CopyTo(Stream.Null);
            }
            catch (Exception)
            {
            }
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void NoContent(Call call) => call.Context.Response.StatusCode = 204;

        private static JObject Body(Call call)
        {
            using (var reader = new StreamReader(call.Request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                try
                {
                    return text.Trim().Length == 0 ? new JObject() : JObject.Parse(text);
                }
                catch (JsonException e)
                {
                    throw new ServerError(400, ErrorCode.Other, "Unknown", "Bad JSON body: " + e.Message);
                }
            }
        }

        private static bool Is(Call call, string method, params string[] pattern)
        {
            if (call.Method != method || call.Segments.Length != pattern.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i] == "#" ? !long.TryParse(call.Segments[i], out _) : pattern[i] != call.Segments[i])
                    return false;
            }
            return true;
        }

        private static long Id(Call call, int segment) => long.Parse(call.Segments[segment]);

        private void Route(Call call)
        {
            // Calls without an account
            if (Is(call, "GET", "noop")) { NoContent(call); return; }
            if (Is(call, "GET", "test")) { WriteJson(call.Context.Response, new { result = "OK" }); return; }
            if (Is(call, "POST", "account")) { CreateAccount(call); return; }
            if (Is(call, "POST", "account", "validation", "resend")) { ResendValidation(call); return; }
            if (Is(call, "GET", "client", "update")) { CheckUpdate(call); return; }
            if (Is(call, "GET", "client", "download")) { DownloadUpdate(call); return; }

            if (Is(call, "GET", "account", "modification"))
            {
                lock (_store.Sync)
                {
                    Authenticate(call);
                }
                Modifications(call);
                return;
            }
            if (Is(call, "POST", "item", "#", "file"))
            {
                Upload(call);
                return;
            }
            if (Is(call, "GET", "item", "#"))
            {
                Download(call);
                return;
            }

            lock (_store.Sync)
            {
                Authenticate(call);
                var response = call.Context.Response;
                object result;
                if (Is(call, "GET", "authentication", "validate")) result = null;
                else if (Is(call, "GET", "config")) result = Config(call.Account);
                else if (Is(call, "GET", "account")) result = AccountJson(call.Account);
                else if (Is(call, "GET", "account", "quota")) result = Quota(call.Account);
                else if (Is(call, "PUT", "account", "security")) result = SetSecurity(call);
                else if (Is(call, "POST", "account", "security")) result = SetPassPhrase(call);
                else if (Is(call, "POST", "account", "device", "ban")) result = BanDevice(call);
                else if (Is(call, "GET", "authentication", "token")) result = WebAccess(call);
                else if (Is(call, "GET", "item", "#", "item")) result = _store.Children(_store.Folder(call.Account, Id(call, 1))).Select(ItemJson).ToList();
                else if (Is(call, "GET", "item", "#", "path")) result = _store.LogicalPath(_store.Get(call.Account, Id(call, 1))).Select(ItemJson).ToList();
                else if (Is(call, "POST", "item", "#", "folder")) result = CreateFolder(call);
                else if (Is(call, "DELETE", "item", "bin")) result = EmptyBin(call);
                else if (Is(call, "DELETE", "item", "#")) result = Delete(call);
                else if (Is(call, "PUT", "item", "#")) result = RenameOrMove(call);
                else if (Is(call, "POST", "item", "#")) result = AccessLink(call);
                else if (Is(call, "POST", "share", "link")) result = LinkShare(call);
                else if (Is(call, "POST", "share", "mail")) result = MailShare(call);
                else if (Is(call, "GET", "contact", "search")) result = SearchContacts(call);
                else if (Is(call, "POST", "sendTo")) result = SendToFriend(call);
                else if (Is(call, "GET", "notification")) result = NextNotification(call);
                else if (Is(call, "PUT", "notification", "#")) result = MarkNotificationRead(call);
                else throw new ServerError(404, ErrorCode.NotFound, "Unknown", "No such call: " + call.Method + " " + string.Join("/", call.Segments));
                _store.Save();
                if (result == null)
                    NoContent(call);
                else
                    WriteJson(response, result);
            }
        }

        /// <summary>
        /// Basic credentials (UTF-8) against the account: an unknown e-mail or a missing header is refused
        /// without counting; a wrong password counts an attempt and locks the account at its maximum.
        /// Then the confirmation, the banned and unconfirmed devices.
        /// </summary>
        private void Authenticate(Call call)
        {
            var header = call.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                throw new ServerError(401, ErrorCode.Other, "User", "Authentication required") { Code = null };
            string email, password;
            try
            {
                var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = text.IndexOf(':');
                email = text.Substring(0, colon);
                password = text.Substring(colon + 1);
            }
            catch (Exception)
            {
                throw new ServerError(401, ErrorCode.Other, "User", "Bad credentials") { Code = null };
            }
            var account = _store.FindAccount(email);
            if (account == null)
                throw new ServerError(401, ErrorCode.Other, "User", "Invalid e-mail or password") { Code = null };
            var state = _store.StateOf(account);
            if (state.Locked)
                throw new ServerError(403, ErrorCode.AccountLocked, "User", "The account is locked");
            if (password != account.Password)
            {
                state.FailedLogins++;
                state.Locked = state.FailedLogins >= account.MaxLoginAttempts;
                _store.Save();
                throw new ServerError(401, ErrorCode.Other, "User", "Invalid e-mail or password")
                {
                    Code = null,
                    LoginAttempts = state.FailedLogins,
                    MaxLoginAttempts = account.MaxLoginAttempts
                };
            }
            if (state.FailedLogins != 0)
            {
                state.FailedLogins = 0;
                _store.Save();
            }
            if (!account.Confirmed)
                throw new ServerError(403, ErrorCode.AccountNotConfirmed, "User", "The account is not confirmed")
                {
                    ResendUri = "rest/account/validation/resend?email=" + Uri.EscapeDataString(account.Email)
                };
            if (call.DeviceId != null && state.BannedDevices.Contains(call.DeviceId))
                throw new ServerError(403, ErrorCode.DeviceDissociated, "Device", "This device was unlinked from the account");
            if (account.ConfirmDevices && (call.DeviceId == null || !account.ConfirmedDevices.Contains(call.DeviceId)))
                throw new ServerError(403, ErrorCode.DeviceMustBeConfirmed, "Device", "This device must be confirmed");
            call.Account = account;
        }

        private static void CheckPayment(Call call)
        {
            if (call.Account.PaymentRequired)
                throw new ServerError(402, ErrorCode.PaymentDefault, "User", "A payment is required");
        }

        private object ItemJson(Item i) => new
        {
            id = i.Id,
            parentId = i.ParentId,
            name = i.Name,
            size = i.Size,
            isDir = i.IsDir,
            modificationDate = i.ModificationDate,
            mimeType = i.MimeType,
            sha1 = i.Sha1,
            md5 = i.Md5,
            isSharedFolder = _store.State.Shares.Any(s => s.Type == "Email" && s.IsWritable && s.ItemIds.Contains(i.Id)),
            isSharedFolderChild = false,
            isWritableShare = _store.State.Shares.Any(s => s.Type == "Email" && s.IsWritable && s.ItemIds.Contains(i.Id))
        };

        private object Config(AccountDef a)
        {
            var state = _store.StateOf(a);
            return new
            {
                rootItemId = _store.Root(a).Id,
                userId = a.UserId,
                userMail = a.Email,
                userName = a.UserName ?? (a.FirstName + " " + a.LastName).Trim(),
                securityType = state.SecurityType,
                passphraseSet = state.PassPhrase != null,
                fileSizeLimits = new
                {
                    // The client takes the default as a ceiling, so no limit (0) is sent as the largest size.
                    defaultMaxFileSize = a.DefaultMaxFileSize > 0 ? a.DefaultMaxFileSize : long.MaxValue,
                    byType = a.FileSizeLimits.Select(l => new { typeName = l.TypeName, maxFileSize = l.MaxFileSize, extensions = l.Extensions })
                },
                lastModificationId = _store.LastChangeId(a.Email),
                maxSpace = a.MaxSpace,
                usedSpace = _store.UsedSpace(a.Email),
                binSpace = _store.BinSpace(a.Email),
                useBin = a.UseBin,
                binAlreadyUsed = state.BinAlreadyUsed,
                paymentRequired = a.PaymentRequired,
                paidAccount = a.PaidAccount
            };
        }

        private static object AccountJson(AccountDef a) => new
        {
            country = a.Country,
            email = a.Email,
            expirationDate = (DateTime?)null,
            familyMemberRole = (string)null,
            firstName = a.FirstName,
            lastName = a.LastName,
            marketingProductCode = (string)null,
            offer = a.Offer,
            userId = a.UserId.ToString()
        };

        private object Quota(AccountDef a) => new { maxSpace = a.MaxSpace, usedSpace = _store.UsedSpace(a.Email), binSpace = _store.BinSpace(a.Email) };

        private void CreateAccount(Call call)
        {
            var body = Body(call);
            lock (_store.Sync)
            {
                var email = (string)body["email"];
                var password = (string)body["password"];
                if (email == null || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    throw new ServerError(400, ErrorCode.EmailAddressCantBeUsed, "User", "The e-mail address '" + email + "' can't be used");
                if (_store.FindAccount(email) != null)
                    throw new ServerError(409, ErrorCode.LoginAlreadyInUse, "User", "An account already exists for '" + email + "'");
                if (password == null || password.Length < 6)
                    throw new ServerError(400, ErrorCode.PasswordRules, "User", "The password must have at least 6 characters");
                var account = new AccountDef
                {
                    Email = email,
                    Password = password,
                    FirstName = (string)body["firstName"],
                    LastName = (string)body["lastName"],
                    Company = (string)body["company"],
                    AccountType = (string)body["accountType"],
                    UserId = _store.Accounts().Select(a => a.UserId).DefaultIfEmpty(0).Max() + 1,
                    Confirmed = false
                };
                _store.State.CreatedAccounts.Add(account);
                _store.Save();
                call.Context.Response.StatusCode = 201;
                WriteJson(call.Context.Response, new { accountId = account.UserId });
            }
        }

        private void ResendValidation(Call call)
        {
            Drain(call.Request);
            lock (_store.Sync)
            {
                var account = _store.FindAccount(call.Query["email"]);
                if (account == null)
                    throw new ServerError(404, ErrorCode.NotFound, "User", "No account for '" + call.Query["email"] + "'");
                _store.StateOf(account).ValidationEmailsSent++;
                _store.Save();
                NoContent(call);
            }
        }

        private object SetSecurity(Call call)
        {
            var body = Body(call);
            var state = _store.StateOf(call.Account);
            var type = (string)body["accountSecurityType"];
            var passPhrase = (string)body["passPhrase"];
            if (state.SecurityType != "None")
                throw new ServerError(409, ErrorCode.PassPhraseAlreadySet, "User", "The account security is already set");
            if (type == "Manual")
            {
                if (passPhrase == null || passPhrase.Length < 8)
                    throw new ServerError(400, ErrorCode.PasswordRules, "User", "The passphrase must have at least 8 characters");
            }
            else if (type == "Auto")
                passPhrase = null;
            else
                throw new ServerError(400, ErrorCode.IncorrectType, "User", "Unknown security type '" + type + "'");
            state.SecurityType = type;
            state.PassPhrase = passPhrase;
            return null;
        }

        private object SetPassPhrase(Call call)
        {
            var passPhrase = (string)Body(call)["passPhrase"];
            var state = _store.StateOf(call.Account);
            if (state.SecurityType == "None")
                throw new ServerError(409, ErrorCode.AccountSecurityNotSet, "User", "The account security is not set");
            if (state.SecurityType == "Manual" && passPhrase != state.PassPhrase)
                throw new ServerError(403, ErrorCode.WrongPassPhrase, "User", "Wrong passphrase");
            return null;
        }

        private object BanDevice(Call call)
        {
            Drain(call.Request);
            if (string.IsNullOrEmpty(call.DeviceId))
                throw new ServerError(400, ErrorCode.NotFound, "Device", "No X-DeviceId given");
            _store.StateOf(call.Account).BannedDevices.Add(call.DeviceId);
            return null;
        }

        private object WebAccess(Call call)
        {
            var token = Guid.NewGuid().ToString("N");
            _store.State.WebTokens.Add(new WebToken { Token = token, Owner = call.Account.Email });
            return new { accessUrl = BaseUri + "web?token=" + token };
        }

        private static DateTime ModificationDate(Call call)
        {
            var header = call.Request.Headers["X-Modification-Date"];
            return header != null && DateTime.TryParse(header, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : DateTime.UtcNow;
        }

        private object CreateFolder(Call call)
        {
            var name = (string)Body(call)["name"];
            CheckPayment(call);
            var parent = _store.Folder(call.Account, Id(call, 1));
            _store.CheckName(parent, name, null);
            var item = new Item { Id = _store.State.NextId++, ParentId = parent.Id, Owner = parent.Owner, Name = name, IsDir = true, ModificationDate = ModificationDate(call) };
            _store.State.Items.Add(item);
            _store.AddChange(parent, false);
            return ItemJson(item);
        }

        /// <summary>
        /// The name comes from Content-Disposition (filename*=UTF-8''… or filename="…"). The body is read
        /// to a temporary file first; then the limits, the quota and the name are checked, and a file of
        /// the same name in the folder is overwritten in place (it keeps its id).
        /// </summary>
        private void Upload(Call call)
        {
            var disposition = call.Request.Headers["Content-Disposition"] ?? "";
            string name = null;
            var star = System.Text.RegularExpressions.Regex.Match(disposition, @"filename\*\s*=\s*UTF-8''([^;]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var plain = System.Text.RegularExpressions.Regex.Match(disposition, "filename\\s*=\\s*\"([^\"]*)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (star.Success)
                name = Uri.UnescapeDataString(star.Groups[1].Value.Trim());
            else if (plain.Success)
                name = plain.Groups[1].Value;

            var temp = Path.Combine(_store.DataDir, "files", "upload-" + Guid.NewGuid().ToString("N"));
            long size = 0;
            byte[] md5, sha1;
            using (var md5Algorithm = MD5.Create())
            using (var sha1Algorithm = SHA1.Create())
            {
                using (var output = File.Create(temp))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = call.Request.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        md5Algorithm.TransformBlock(buffer, 0, read, null, 0);
                        sha1Algorithm.TransformBlock(buffer, 0, read, null, 0);
                        size += read;
                    }
                }
                md5Algorithm.TransformFinalBlock(new byte[0], 0, 0);
                sha1Algorithm.TransformFinalBlock(new byte[0], 0, 0);
                md5 = md5Algorithm.Hash;
                sha1 = sha1Algorithm.Hash;
            }
            try
            {
                lock (_store.Sync)
                {
                    Authenticate(call);
                    CheckPayment(call);
                    var account = call.Account;
                    var parent = _store.Folder(account, Id(call, 1));
                    var existing = _store.Children(parent).FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                    _store.CheckName(parent, name, existing != null && !existing.IsDir ? existing : null);

                    var extension = Path.GetExtension(name).TrimStart('.');
                    var typeLimit = account.FileSizeLimits.FirstOrDefault(l => l.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
                    var maxFileSize = typeLimit != null ? typeLimit.MaxFileSize : account.DefaultMaxFileSize;
                    if (maxFileSize > 0 && size > maxFileSize)
                        throw new ServerError(413, ErrorCode.FileTooLarge, "Item", "The file is larger than " + maxFileSize + " bytes");

                    if (account.MaxSpace > 0)
                    {
                        var used = _store.UsedSpace(account.Email);
                        if (used >= account.MaxSpace)
                            throw new ServerError(507, ErrorCode.StorageQuotaExceeded, "User", "The storage quota is exceeded");
                        if (used - (existing?.Size ?? 0) + size > account.MaxSpace)
                            throw new ServerError(507, ErrorCode.NotEnoughSpace, "Item", "Not enough space left for " + size + " bytes");
                    }

                    var item = existing ?? new Item { Id = _store.State.NextId++, ParentId = parent.Id, Owner = account.Email, Name = name };
                    if (existing == null)
                        _store.State.Items.Add(item);
                    item.Size = size;
                    item.Md5 = md5;
                    item.Sha1 = sha1;
                    item.ModificationDate = ModificationDate(call);
                    item.MimeType = MimeMapping.GetMimeMapping(name);
                    var content = _store.ContentPath(item.Id);
                    if (File.Exists(content))
                        File.Delete(content);
                    File.Move(temp, content);
                    _store.AddChange(parent, false);
                    _store.Save();
                    WriteJson(call.Context.Response, ItemJson(item));
                }
            }
            finally
            {
                if (File.Exists(temp))
                    File.Delete(temp);
            }
        }

        private void Download(Call call)
        {
            Stream content;
            Item item;
            lock (_store.Sync)
            {
                Authenticate(call);
                item = _store.Get(call.Account, Id(call, 1));
                if (item.IsDir)
                    throw new ServerError(400, ErrorCode.IncorrectType, "Item", "Item " + item.Id + " is a folder");
                content = File.OpenRead(_store.ContentPath(item.Id));
            }
            using (content)
            {
                var response = call.Context.Response;
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = content.Length;
                response.Headers["X-Modification-Date"] = item.ModificationDate.ToString("o");
                response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(item.Name);
                content.CopyTo(response.OutputStream);
            }
        }

        /// <summary>
        /// With the recycle bin the item and everything below it go into the bin; without it they are
        /// removed with their contents.
        /// </summary>
        private object Delete(Call call)
        {
            var item = _store.Get(call.Account, Id(call, 1));
            var state = _store.StateOf(call.Account);
            if (item.Id == state.RootItemId)
                throw new ServerError(403, ErrorCode.PermissionDenied, "Item", "The root folder can't be deleted");
            var parent = _store.Get(call.Account, item.ParentId);
            var all = new[] { item }.Concat(_store.Descendants(item)).ToList();
            if (call.Account.UseBin)
            {
                all.ForEach(i => i.InBin = true);
                state.BinAlreadyUsed = true;
            }
            else
            {
                all.ForEach(_store.Remove);
            }
            _store.AddChange(parent, false);
            return null;
        }

        private object EmptyBin(Call call)
        {
            _store.State.Items.Where(i => i.Owner == call.Account.Email && i.InBin).ToList().ForEach(_store.Remove);
            return null;
        }

        /// <summary>
        /// PUT item/{id}: the content type tells a rename ({"name"}) from a move ({"parentId"}).
        /// </summary>
        private object RenameOrMove(Call call)
        {
            var contentType = call.Request.ContentType ?? "";
            var body = Body(call);
            var item = _store.Get(call.Account, Id(call, 1));
            if (item.Id == _store.StateOf(call.Account).RootItemId)
                throw new ServerError(403, ErrorCode.PermissionDenied, "Item", "The root folder can't be renamed or moved");
            var oldParent = _store.Get(call.Account, item.ParentId);
            if (contentType.StartsWith("application/vnd.telratro.rename+json"))
            {
                var name = (string)body["name"];
                _store.CheckName(oldParent, name, item);
                item.Name = name;
                _store.AddChange(oldParent, item.IsDir);
            }
            else if (contentType.StartsWith("application/vnd.telratro.move+json"))
            {
                var newParent = _store.Folder(call.Account, (long?)body["parentId"] ?? 0);
                if (newParent == item || _store.Descendants(item).Contains(newParent))
                    throw new ServerError(403, ErrorCode.PermissionDenied, "Item", "A folder can't be moved into itself");
                _store.CheckName(newParent, (string)body["name"] ?? item.Name, item);
                item.ParentId = newParent.Id;
                item.Name = (string)body["name"] ?? item.Name;
                _store.AddChange(oldParent, false);
                _store.AddChange(newParent, item.IsDir);
            }
            else
                throw new ServerError(415, ErrorCode.IncorrectType, "Item", "Unknown content type '" + contentType + "'");
            return ItemJson(item);
        }

        private Share NewShare(Call call, string type, IEnumerable<long> itemIds)
        {
            var ids = itemIds.ToList();
            if (ids.Count == 0)
                throw new ServerError(400, ErrorCode.NotFound, "Share", "No item to share");
            ids.ForEach(id => _store.Get(call.Account, id));
            var share = new Share
            {
                Id = _store.State.Shares.Count + 1,
                Owner = call.Account.Email,
                Type = type,
                Token = Guid.NewGuid().ToString("N"),
                CreationDate = DateTime.UtcNow,
                ItemIds = ids
            };
            _store.State.Shares.Add(share);
            return share;
        }

        private object AccessLink(Call call)
        {
            if (!(call.Request.ContentType ?? "").StartsWith("application/vnd.telratro.share+json"))
                throw new ServerError(415, ErrorCode.IncorrectType, "Item", "Unknown content type '" + call.Request.ContentType + "'");
            Drain(call.Request);
            var share = NewShare(call, "Link", new[] { Id(call, 1) });
            return new { url = BaseUri + "link/" + share.Token };
        }

        private object LinkShare(Call call)
        {
            var ids = ((JArray)Body(call)["itemIds"] ?? new JArray()).Select(t => (long)t);
            var share = NewShare(call, "Link", ids);
            return new { url = BaseUri + "link/" + share.Token };
        }

        private object MailShare(Call call)
        {
            var body = Body(call);
            var recipients = ((JArray)body["shareRecipients"] ?? new JArray())
                .Select(r => new Recipient { Email = (string)r["email"], FirstName = (string)r["firstName"], LastName = (string)r["lastName"] }).ToList();
            if (recipients.Count == 0 || recipients.Any(r => string.IsNullOrEmpty(r.Email) || !r.Email.Contains("@")))
                throw new ServerError(400, ErrorCode.EmailAddressCantBeUsed, "Share", "Every recipient needs an e-mail address");
            var secured = (bool?)body["isSecured"] ?? false;
            var password = (string)body["password"];
            if (secured && string.IsNullOrEmpty(password))
                throw new ServerError(400, ErrorCode.PasswordRules, "Share", "A secured share needs a password");
            var share = NewShare(call, "Email", ((JArray)body["itemIds"] ?? new JArray()).Select(t => (long)t));
            share.Recipients = recipients;
            share.IsSecured = secured;
            share.Password = password;
            share.IsWritable = (bool?)body["isWritable"] ?? false;
            share.Notify = (bool?)body["notify"] ?? false;
            share.Title = (string)body["msgTitle"];
            share.Body = (string)body["msgBody"];
            return ShareJson(share);
        }

        private object ShareJson(Share share) => new
        {
            id = share.Id,
            creationDate = share.CreationDate,
            isEnabled = true,
            isSecured = share.IsSecured,
            items = share.ItemIds.Select(id => _store.State.Items.FirstOrDefault(i => i.Id == id)).Where(i => i != null && !i.InBin).Select(ItemJson),
            recipients = share.Recipients.Select(r => new { id = (long?)null, lastName = r.LastName, firstName = r.FirstName, email = r.Email }),
            type = share.Type
        };

        private object SearchContacts(Call call)
        {
            var text = call.Query["q"] ?? "";
            return _store.Contacts()
                .Where(c => new[] { c.Email, c.FirstName, c.LastName, c.FirstName + " " + c.LastName }
                    .Any(s => s != null && s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(c => new { email = c.Email, firstName = c.FirstName, lastName = c.LastName })
                .ToList();
        }

        private object SendToFriend(Call call)
        {
            var body = Body(call);
            var address = (string)body["address"];
            if (address == null || !address.Contains("@"))
                throw new ServerError(400, ErrorCode.EmailAddressCantBeUsed, "Contact", "The e-mail address '" + address + "' can't be used");
            _store.State.SentToFriends.Add(new SentMessage { Owner = call.Account.Email, Address = address, Body = (string)body["body"], Date = DateTime.UtcNow });
            return null;
        }

        private object NextNotification(Call call)
        {
            var read = _store.StateOf(call.Account).ReadNotifications;
            var next = _store.Notifications().FirstOrDefault(n => !read.Contains(n.Id));
            if (next == null)
                return null;
            // The type goes out only when the file gives one: the client knows no type names yet.
            var notification = new JObject { ["id"] = next.Id, ["message"] = next.Message };
            if (next.Type != null)
                notification["type"] = next.Type;
            return notification;
        }

        private object MarkNotificationRead(Call call)
        {
            Drain(call.Request);
            var id = (int)Id(call, 1);
            if (_store.Notifications().All(n => n.Id != id))
                throw new ServerError(404, ErrorCode.NotFound, "Application", "No notification " + id);
            var read = _store.StateOf(call.Account).ReadNotifications;
            if (!read.Contains(id))
                read.Add(id);
            return null;
        }

        /// <summary>
        /// The changes after since; with nowait=false the call waits until one comes or the long-poll
        /// timeout passes, then answers (possibly []).
        /// </summary>
        private void Modifications(Call call)
        {
            long.TryParse(call.Query["since"], out var since);
            bool wait = string.Equals(call.Query["nowait"], "false", StringComparison.OrdinalIgnoreCase);
            var deadline = DateTime.UtcNow + LongPollTimeout;
            object result;
            lock (_store.Sync)
            {
                List<Change> changes;
                while ((changes = _store.State.Changes.Where(c => c.Owner == call.Account.Email && c.Id > since).ToList()).Count == 0 &&
                       wait && _listener.IsListening)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        break;
                    Monitor.Wait(_store.Sync, left);
                }
                result = changes.Select(c => new { changeId = c.Id, id = c.ItemId, path = c.Path, recurse = c.Recurse }).ToList();
            }
            WriteJson(call.Context.Response, result);
        }

        private static Version ParseVersion(string text) => Version.TryParse(text, out var v) ? v : new Version(0, 0);

        private void CheckUpdate(Call call)
        {
            var current = ParseVersion(call.Query["version"]);
            var newest = _store.Updates()
                .Where(u => u.Code == call.Query["code"] && ParseVersion(u.Version) > current)
                .OrderByDescending(u => ParseVersion(u.Version))
                .FirstOrDefault();
            WriteJson(call.Context.Response, newest == null
                ? (object)new { available = false, forceUpdate = false, version = (string)null }
                : new { available = true, forceUpdate = newest.ForceUpdate, version = newest.Version });
        }

        private void DownloadUpdate(Call call)
        {
            var update = _store.Updates().FirstOrDefault(u => u.Code == call.Query["code"] && u.Version == call.Query["version"]);
            var path = update == null ? null : Path.Combine(_store.DataDir, update.File);
            if (path == null || !File.Exists(path))
                throw new ServerError(404, ErrorCode.NotFound, "Application", "No update " + call.Query["version"] + " for " + call.Query["code"]);
            using (var content = File.OpenRead(path))
            {
                var response = call.Context.Response;
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = content.Length;
                content.CopyTo(response.OutputStream);
            }
        }

        /// <summary>
        /// The pages behind the links the API hands out: link/{token} lists the shared items, web?token=
        /// opens the account once.
        /// </summary>
        private void Pages(Call call)
        {
            lock (_store.Sync)
            {
                if (call.Method == "GET" && call.Segments.Length == 2 && call.Segments[0] == "link")
                {
                    var share = _store.State.Shares.FirstOrDefault(s => s.Token == call.Segments[1]);
                    if (share == null)
                        throw new ServerError(404, ErrorCode.NotFound, "Share", "No such link");
                    WriteJson(call.Context.Response, ShareJson(share));
                    return;
                }
                if (call.Method == "GET" && call.Segments.Length == 1 && call.Segments[0] == "web")
                {
                    var token = _store.State.WebTokens.FirstOrDefault(t => t.Token == call.Query["token"]);
                    if (token == null)
                        throw new ServerError(403, ErrorCode.PermissionDenied, "User", "Invalid or used token");
                    _store.State.WebTokens.Remove(token);
                    _store.Save();
                    var page = Encoding.UTF8.GetBytes("<html><body>Signed in as " + WebUtility.HtmlEncode(token.Owner) + "</body></html>");
                    call.Context.Response.ContentType = "text/html; charset=utf-8";
                    call.Context.Response.OutputStream.Write(page, 0, page.Length);
                    return;
                }
                throw new ServerError(404, ErrorCode.NotFound, "Unknown", "Not found");
            }
        }
    }
}
