// Stand-in for the storage server's data: the accounts, contacts, CRM notifications and client updates
// are read from files in the data folder; items, changes, shares and the per-account state are kept in
// state.json there, and the contents of the files under files/<item id>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace StorageServer
{
    /// <summary>
    /// Error codes sent in X-Error-Code, by name; the same names and values as the client's
    /// ServerExceptionCode.
    /// </summary>
    public enum ErrorCode
    {
        LoginAlreadyInUse = 1,
        EntityNameAlreadyInUse = 2,
        PasswordRules = 3,
        AccountLocked = 4,
        NotFound = 5,
        PermissionDenied = 8,
        NotEnoughSpace = 9,
        IncorrectType = 10,
        PassPhraseAlreadySet = 11,
        AccountSecurityNotSet = 12,
        WrongPassPhrase = 14,
        FileTooLarge = 15,
        DeviceDissociated = 17,
        DeviceMustBeConfirmed = 20,
        EmailAddressCantBeUsed = 21,
        PaymentDefault = 22,
        StorageQuotaExceeded = 23,
        InvalidEntityName = 28,
        AccountNotConfirmed = 36,
        Other = 99
    }

    /// <summary>
    /// A refused request: HTTP status, error code and entity, and a readable message.
    /// </summary>
    public class ServerError : Exception
    {
        public ServerError(int status, ErrorCode code, string entity, string message) : base(message)
        {
            Status = status;
            Code = code;
            Entity = entity;
        }

        public int Status { get; }
        public ErrorCode? Code { get; set; }
        public string Entity { get; }
        public string ResendUri { get; set; }
        public int? LoginAttempts { get; set; }
        public int? MaxLoginAttempts { get; set; }
    }

    /// <summary>
    /// One account of accounts.json (or created through POST account).
    /// </summary>
    public class AccountDef
    {
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("userId")] public long UserId { get; set; }
        [JsonProperty("userName")] public string UserName { get; set; }
        [JsonProperty("firstName")] public string FirstName { get; set; }
        [JsonProperty("lastName")] public string LastName { get; set; }
        [JsonProperty("company")] public string Company { get; set; }
        [JsonProperty("accountType")] public string AccountType { get; set; }
        [JsonProperty("country")] public string Country { get; set; }
        [JsonProperty("offer")] public string Offer { get; set; }
        [JsonProperty("securityType")] public string SecurityType { get; set; } = "None";
        [JsonProperty("passPhrase")] public string PassPhrase { get; set; }
        /// <summary>Bytes; 0 or less means unlimited.</summary>
        [JsonProperty("maxSpace")] public long MaxSpace { get; set; }
        /// <summary>Bytes; 0 or less means no limit.</summary>
        [JsonProperty("defaultMaxFileSize")] public long DefaultMaxFileSize { get; set; }
        [JsonProperty("fileSizeLimits")] public List<TypeLimit> FileSizeLimits { get; set; } = new List<TypeLimit>();
        [JsonProperty("useBin")] public bool UseBin { get; set; } = true;
        [JsonProperty("confirmed")] public bool Confirmed { get; set; } = true;
        [JsonProperty("paymentRequired")] public bool PaymentRequired { get; set; }
        [JsonProperty("paidAccount")] public bool PaidAccount { get; set; }
        [JsonProperty("maxLoginAttempts")] public int MaxLoginAttempts { get; set; } = 5;
        [JsonProperty("confirmDevices")] public bool ConfirmDevices { get; set; }
        [JsonProperty("confirmedDevices")] public List<string> ConfirmedDevices { get; set; } = new List<string>();
    }

    public class TypeLimit
    {
        [JsonProperty("typeName")] public string TypeName { get; set; }
        [JsonProperty("maxFileSize")] public long MaxFileSize { get; set; }
        [JsonProperty("extensions")] public List<string> Extensions { get; set; } = new List<string>();
    }

    /// <summary>
    /// What the server learns about an account while it runs.
    /// </summary>
    public class AccountState
    {
        public string Email { get; set; }
        public string SecurityType { get; set; }
        public string PassPhrase { get; set; }
        public int FailedLogins { get; set; }
        public bool Locked { get; set; }
        public long RootItemId { get; set; }
        public bool BinAlreadyUsed { get; set; }
        public int ValidationEmailsSent { get; set; }
        public List<string> BannedDevices { get; set; } = new List<string>();
        public List<int> ReadNotifications { get; set; } = new List<int>();
    }

    public class Item
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public string Owner { get; set; }
        public string Name { get; set; }
        public bool IsDir { get; set; }
        public long Size { get; set; }
        public DateTime ModificationDate { get; set; }
        public string MimeType { get; set; }
        public byte[] Md5 { get; set; }
        public byte[] Sha1 { get; set; }
        public bool InBin { get; set; }
    }

    public class Change
    {
        public long Id { get; set; }
        public string Owner { get; set; }
        public long ItemId { get; set; }
        public string Path { get; set; }
        public bool Recurse { get; set; }
    }

    public class Recipient
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class Share
    {
        public long Id { get; set; }
        public string Owner { get; set; }
        /// <summary>Link or Email.</summary>
        public string Type { get; set; }
        public string Token { get; set; }
        public DateTime CreationDate { get; set; }
        public List<long> ItemIds { get; set; } = new List<long>();
        public List<Recipient> Recipients { get; set; } = new List<Recipient>();
        public bool IsSecured { get; set; }
        public string Password { get; set; }
        public bool IsWritable { get; set; }
        public bool Notify { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public class SentMessage
    {
        public string Owner { get; set; }
        public string Address { get; set; }
        public string Body { get; set; }
        public DateTime Date { get; set; }
    }

    public class WebToken
    {
        public string Token { get; set; }
        public string Owner { get; set; }
    }

    public class State
    {
        public long NextId { get; set; } = 1;
        public long NextChangeId { get; set; } = 1;
        public List<AccountDef> CreatedAccounts { get; set; } = new List<AccountDef>();
        public List<AccountState> Accounts { get; set; } = new List<AccountState>();
        public List<Item> Items { get; set; } = new List<Item>();
        public List<Change> Changes { get; set; } = new List<Change>();
        public List<Share> Shares { get; set; } = new List<Share>();
        public List<SentMessage> SentToFriends { get; set; } = new List<SentMessage>();
        public List<WebToken> WebTokens { get; set; } = new List<WebToken>();
    }

    /// <summary>
    /// The data folder. Every member is used under the lock Sync; AddChange pulses it for long-polls.
    /// </summary>
    public class Store
    {
        private readonly string _dir;

        public Store(string dataDir)
        {
            _dir = dataDir;
            Directory.CreateDirectory(Path.Combine(_dir, "files"));
            var statePath = Path.Combine(_dir, "state.json");
            State = File.Exists(statePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath)) : new State();
        }

        public object Sync { get; } = new object();

        public State State { get; }

        public string DataDir => _dir;

        public void Save()
        {
            var path = Path.Combine(_dir, "state.json");
            File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(State, Formatting.Indented));
            if (File.Exists(path))
                File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        public string ContentPath(long id) => Path.Combine(_dir, "files", id.ToString());

        private T ReadFile<T>(string name) where T : new()
        {
            var path = Path.Combine(_dir, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        /// <summary>
        /// accounts.json (read on each use, so an edit applies at once) followed by the created accounts.
        /// A missing userId is the account's position, counted from 1.
        /// </summary>
        public List<AccountDef> Accounts()
        {
            var accounts = ReadFile<List<AccountDef>>("accounts.json");
            for (int i = 0; i < accounts.Count; i++)
            {
                if (accounts[i].UserId == 0)
                    accounts[i].UserId = i + 1;
            }
            return accounts.Concat(State.CreatedAccounts).ToList();
        }

        public AccountDef FindAccount(string email) =>
            Accounts().FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        public AccountState StateOf(AccountDef account)
        {
            var state = State.Accounts.FirstOrDefault(s => string.Equals(s.Email, account.Email, StringComparison.OrdinalIgnoreCase));
            if (state == null)
            {
                state = new AccountState { Email = account.Email, SecurityType = account.SecurityType ?? "None", PassPhrase = account.PassPhrase };
                State.Accounts.Add(state);
            }
            return state;
        }

        public List<JsonContact> Contacts() => ReadFile<List<JsonContact>>("contacts.json");

        public List<JsonNotification> Notifications() => ReadFile<List<JsonNotification>>("notifications.json");

        public List<JsonUpdate> Updates() => ReadFile<List<JsonUpdate>>("updates.json");

        public Item Root(AccountDef account)
        {
            var state = StateOf(account);
            var root = State.Items.FirstOrDefault(i => i.Id == state.RootItemId && i.Owner == account.Email);
            if (root == null)
            {
                root = new Item { Id = State.NextId++, Owner = account.Email, Name = "", IsDir = true, ModificationDate = DateTime.UtcNow };
                State.Items.Add(root);
                state.RootItemId = root.Id;
            }
            return root;
        }

        /// <summary>
        /// The account's item with this id, outside the recycle bin.
        /// </summary>
        public Item Get(AccountDef account, long id)
        {
            Root(account);
            var item = State.Items.FirstOrDefault(i => i.Id == id && i.Owner == account.Email && !i.InBin);
            if (item == null)
                throw new ServerError(404, ErrorCode.NotFound, "Item", "Item " + id + " was not found");
            return item;
        }

        public Item Folder(AccountDef account, long id)
        {
            var item = Get(account, id);
            if (!item.IsDir)
                throw new ServerError(400, ErrorCode.IncorrectType, "Item", "Item " + id + " is not a folder");
            return item;
        }

        public IEnumerable<Item> Children(Item parent) =>
            State.Items.Where(i => i.ParentId == parent.Id && i.Owner == parent.Owner && !i.InBin && i.Id != parent.Id);

        public IEnumerable<Item> Descendants(Item item)
        {
            foreach (var child in State.Items.Where(i => i.ParentId == item.Id && i.Owner == item.Owner).ToList())
            {
                yield return child;
                foreach (var d in Descendants(child))
                    yield return d;
            }
        }

        /// <summary>
        /// The folders from below the root down to the item itself.
        /// </summary>
        public List<Item> LogicalPath(Item item)
        {
            var path = new List<Item>();
            var rootId = StateOf(FindAccount(item.Owner)).RootItemId;
            for (var current = item; current != null && current.Id != rootId;
                 current = State.Items.FirstOrDefault(i => i.Id == current.ParentId && i.Owner == item.Owner))
            {
                path.Insert(0, current);
            }
            return path;
        }

        public string PathText(Item item) => string.Join("\\", LogicalPath(item).Select(i => i.Name));

        /// <summary>
        /// Checks a new name in the folder: the characters Windows refuses, and a name already taken
        /// (compared without case) by another item.
        /// </summary>
        public void CheckName(Item folder, string name, Item self)
        {
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0 || name.IndexOfAny("\\/:*?\"<>|".ToCharArray()) >= 0 ||
                name.Any(c => c < 32) || name.EndsWith(".") || name.EndsWith(" "))
                throw new ServerError(400, ErrorCode.InvalidEntityName, "Item", "Invalid name '" + name + "'");
            if (Children(folder).Any(i => i != self && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ServerError(409, ErrorCode.EntityNameAlreadyInUse, "Item", "The name '" + name + "' is already in use");
        }

        public long UsedSpace(string owner) => State.Items.Where(i => i.Owner == owner && !i.IsDir).Sum(i => i.Size);

        public long BinSpace(string owner) => State.Items.Where(i => i.Owner == owner && !i.IsDir && i.InBin).Sum(i => i.Size);

        public long LastChangeId(string owner) => State.Changes.Where(c => c.Owner == owner).Select(c => c.Id).DefaultIfEmpty(0).Max();

        /// <summary>
        /// Records that the children of a folder changed and wakes the long-polls.
        /// </summary>
        public void AddChange(Item folder, bool recurse)
        {
            State.Changes.Add(new Change { Id = State.NextChangeId++, Owner = folder.Owner, ItemId = folder.Id, Path = PathText(folder), Recurse = recurse });
            Monitor.PulseAll(Sync);
        }

        public void Remove(Item item)
        {
            State.Items.Remove(item);
            if (File.Exists(ContentPath(item.Id)))
                File.Delete(ContentPath(item.Id));
        }
    }

    public class JsonContact
    {
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("firstName")] public string FirstName { get; set; }
        [JsonProperty("lastName")] public string LastName { get; set; }
    }

    public class JsonNotification
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
    }

    public class JsonUpdate
    {
        [JsonProperty("code")] public string Code { get; set; }
        [JsonProperty("version")] public string Version { get; set; }
        /// <summary>The installer, relative to the data folder.</summary>
        [JsonProperty("file")] public string File { get; set; }
        [JsonProperty("forceUpdate")] public bool ForceUpdate { get; set; }
    }
}
