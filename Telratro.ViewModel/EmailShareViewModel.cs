/*
 * Backs the dialog that shares selected sync items by email. The constructor wraps each item for
 * display, fills the default subject and body from the account info, and starts loading contacts
 * in the background; the result lands in Contacts on the dispatcher. Changes to Subject,
 * Recipients, Password or PasswordProtected, and any change inside the recipients collection,
 * trigger Validate for that field. Validate edits a copy of Errors, assigns it, and asks
 * CommandManager to poll SendCommand again. Send validates every field and closes with true only
 * when no message remains, Cancel closes with false, and RemoveItem keeps Items and SharedItems in
 * step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Telratro.Core.Business;
using Telratro.Core.Messages;
using Res = Telratro.Localization.LocalizedStrings;
using Telratro.ViewModel.UiServices;
using Telratro.Utils;
using Telratro.Utils.Collections;
using Telratro.Utils.Text;
using Telratro.Utils.Threading;
using System.Windows.Media;

namespace Telratro.ViewModel
{
    public class EmailShareViewModel : DialogViewModelBase
    {
        #region private fields
        /// <summary>
        /// The list from the event args is held by reference, so removals made here change the
        /// caller's list too.
        /// </summary>
        private readonly IList<SyncItem> _items;
        private IList<ContactViewModel> _contacts;
        private readonly ObservableCollection<SharedItemViewModel> _sharedItems; 
        private ObservableCollection<ContactViewModel> _recipients;
        private string _subject;
        private string _message;
        private bool _passwordProtected;
        private bool _isSharedFolder;
        private bool _notifyOnFileAdded;
        private string _password;
        /// <summary>
        /// Starts null, which CanSend treats as having no errors, so Send is enabled until a
        /// validation records a message.
        /// </summary>
        private DataErrorInfo _errors;
        #endregion

        #region constructor

        public EmailShareViewModel(EmailShareRequestEventArgs e)
        {
            this._items = e.Items;
            this._sharedItems = this._items.Select(i => new SharedItemViewModel(i)).ToObservableCollection();
            var context = this.SyncService.AccountInfo;
            this._subject = Res.ShareByEmailDefaultSubjectFormat.Format(context);
            this._message = Res.ShareByEmailDefaultBodyFormat.Format(context);
            this._recipients = new ObservableCollection<ContactViewModel>();
            // Edits inside the collection revalidate Recipients; assigning a collection through
            // the setter is handled by OnPropertyChanged instead.
            this._recipients.CollectionChanged += this._recipients_CollectionChanged;
            this.BeginGetContacts();
        }

        private void BeginGetContacts()
        {
            // Queries contacts with an empty search string on a background task and hands the
            // result to EndGetContacts on the dispatcher scheduler.
            TaskHelper.StartNew(() => this.SyncService.SearchContacts(""))
                .ContinueWith(this.EndGetContacts, this.DispatcherService.TaskScheduler);
        }

        private void EndGetContacts(System.Threading.Tasks.Task<IList<Contact>> t)
        {
            // A faulted or cancelled search leaves Contacts unchanged, and no message is shown.
            if (t.Exception == null && !t.IsCanceled)
            {
                this.Contacts = t.Result.Select(c => new ContactViewModel(c)).ToList();
            }
        }

        #endregion

        public IList<ContactViewModel> Contacts {
            get { return this._contacts; }
            set { this.SetProperty(ref this._contacts, value); }
        }

        #region Bound Properties

        public IList<SyncItem> Items { get { return this._items; } }

        public IList<SharedItemViewModel> SharedItems { get { return this._sharedItems; } }

        public ObservableCollection<ContactViewModel> Recipients
        {
            get { return this._recipients; }
            set { this.SetProperty(ref this._recipients, value); }
        }

        public string Subject
        {
            get { return this._subject; }
            set { this.SetProperty(ref this._subject, value); }
        }

        public string Message
        {
            get { return this._message; }
            set { this.SetProperty(ref this._message, value); }
        }

        public bool PasswordProtected
        {
            get { return this._passwordProtected; }
            set { this.SetProperty(ref this._passwordProtected, value); }
        }

        public bool IsSharedFolder
        {
            // The stored choice is kept, but reads return false whenever the selection is not a
            // single directory.
            get { return this.CanBeSharedFolder && this._isSharedFolder; }
            set { this.SetProperty(ref this._isSharedFolder, value); }
        }

        /// <summary>
        /// True only when exactly one item remains and it is a directory.
        /// </summary>
        public bool CanBeSharedFolder { get { return this.Items.Count == 1 && this.Items[0].IsDirectory; } }

        public bool NotifyOnFileAdded
        {
            get { return this._notifyOnFileAdded; }
            set { this.SetProperty(ref this._notifyOnFileAdded, value); }
        }

        public string Password
        {
            get { return this._password; }
            set { this.SetProperty(ref this._password, value); }
        }

        public DataErrorInfo Errors
        {
            get { return this._errors; }
            set { this.SetProperty(ref this._errors, value); }
        }

        public override string Title { get { return Res.ShareByEmail; } }

        #endregion

        #region Commands

        public System.Windows.Input.ICommand CancelCommand { get { return new DelegateCommand(this.Cancel); } }

        public System.Windows.Input.ICommand SendCommand { get { return new DelegateCommand(this.Send, this.CanSend); } }

        public System.Windows.Input.ICommand RemoveItemCommand { get { return new DelegateCommand<SharedItemViewModel>(this.RemoveItem); } }

        #endregion

        #region Command methods


        private void RemoveItem(SharedItemViewModel vm)
        {
            // Refuses to remove the last item, so at least one item always remains.
            if (this._items.Count < 2)
            {
                this.DialogService.ShowMessage(Res.CantRemoveLastSharedItemText, icon: System.Windows.MessageBoxImage.Exclamation);
            }
            else
            {
                // The item is matched to the row by Id. The row is removed even if no item
                // matches.
                var item = this._items.FirstOrDefault(i => i.Id == vm.Id);

                if (item != null)
                    this._items.Remove(item);

                this._sharedItems.Remove(vm);
                // Removing items can leave a single directory, which changes whether the
                // shared-folder option applies.
                this.OnPropertyChanged("CanBeSharedFolder");
            }
        }

        private bool CanSend()
        {
            return Errors == null || Errors.Error.IsNullOrEmpty();
        }

        private void Send()
        {
            // Validates every field, so untouched fields, such as an empty recipients list, are
            // flagged before closing.
            this.Validate();

            if (this.CanSend())
            {
                this.OnCloseRequested(true);
            }
        }

        #endregion

        #region event handlers

        private void Cancel()
        {
            this.OnCloseRequested(false);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Errors is not in this list, so the assignment at the end of Validate does not start
            // another round.
            if (propertyName.In("Subject", "Recipients", "Password", "PasswordProtected"))
            {
                this.Validate(propertyName);
            }
        }

        private void _recipients_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.Validate("Recipients");
        }

        #endregion

        #region validation

        private void Validate(string parameterName = null)
        {
            // A null or empty name means every field is checked.
            bool validateAll = parameterName.IsNullOrEmpty();
            // Working on a copy and assigning it at the end changes the Errors property itself, so
            // bindings to Errors read every entry again.
            var errors = this._errors != null ? this._errors.Clone() : new DataErrorInfo();

            if (validateAll || parameterName == "Recipients")
            {
                // Cleared first, so a field that now passes loses its old message.
                errors["Recipients"] = null;

                var recipients = this.Recipients;

                // Only the first failing rule is reported: first an empty list, then any invalid
                // address, then more than 99 recipients. Example: 100 recipients with one bad
                // address reports the invalid address, not the count.
                if (recipients.Count == 0)
                {
                    errors["Recipients"] = Res.ShareRecipientEmailsMandatory;
                }
                else if (recipients.Any(r => !r.Email.IsValidEmail()))
                {
                    errors["Recipients"] = Res.NotAValidEmail;
                }
                else if (recipients.Count > 99)
                {
                    errors["Recipients"] = Res.TooManyShareRecipients;
                }
            }

            if (validateAll || parameterName == "Subject")
            {
                errors["Subject"] = null;

                if (Subject.IsNullOrEmpty())
                {
                    errors["Subject"] = Res.ShareSubjectMandatory;
                }
            }

            // Turning protection on or off changes whether the password is needed at all.
            if (validateAll || parameterName.In("Password", "PasswordProtected"))
            {
                errors["Password"] = null;

                if (this.PasswordProtected)
                {
                    // The entry was just cleared, so switching protection off removes any password
                    // message. Example: a 31-character password gives MaxPasswordLength, while a
                    // 30-character one passes.
                    if (this.Password.IsNullOrEmpty())
                    {
                        errors["Password"] =  Res.PasswordIsMandatory;
                    }
                    else if (this.Password.Length > 30)
                    {
                        errors["Password"] = Res.MaxPasswordLength;
                    }
                }
            }

            this.Errors = errors;
            // SendCommand's can-execute is polled again, so the button follows the new messages.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region inner classes

        /// <summary>
        /// Row for one shared item, showing its name and an icon loaded on demand.
        /// </summary>
        public class SharedItemViewModel : ViewModelBase
        {
            private readonly SyncItem _item;
            private ImageSource _icon;

            public SharedItemViewModel(SyncItem item)
            {
                this._item = item;
            }

            public string Name { get { return this._item.Name; } }
            public long Id { get { return this._item.Id; } }
            public ImageSource Icon
            {
                get
                {
                    // The first read starts an asynchronous load and returns null. When the load
                    // completes, the continuation on the dispatcher stores the icon and raises
                    // Icon, so the binding reads the cached value. Reads before that point start
                    // further loads, and a failed load skips the continuation, so the next read
                    // tries again.
                    if (this._icon == null)
                    {
                        (this._item.IsDirectory
                            ? IconManager.GetSmallDirectoryIconAsync()
                            : IconManager.GetSmallFileIconAsync(this._item.Name))
                            .ContinueWith(t =>
                            {
                                this._icon = t.Result;
                                this.OnPropertyChanged("Icon");

                            }, System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion, this.DispatcherService.TaskScheduler);
                    }

                    return this._icon;
                }
            }
        }

        #endregion
    }
}
