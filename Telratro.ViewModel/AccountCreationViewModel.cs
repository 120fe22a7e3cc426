/*
 * Gathers the fields of a sign-up form, checks them, and submits an account creation request off
 * the UI thread. Every property change notification passes through the OnPropertyChanged override
 * to ValidateProperty. ValidateProperty looks the name up in _validators and writes the result
 * into Errors, so bound fields show their messages as the user types. CreateAccountCommand's
 * can-execute runs all validators without touching Errors, while CreateAccount reruns them with
 * errors shown before it starts the request. The result comes back on the dispatcher scheduler:
 * success stores the credentials in Settings and posts a message, and failure shows a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Telratro.Core.Business;
using Telratro.Utils;
using Telratro.Utils.Reflection;
using Telratro.Utils.Security;
using Telratro.Utils.Threading;
using Res = Telratro.Localization.LocalizedStrings;
using Msg = Telratro.Utils.Messenger;

namespace Telratro.ViewModel
{
    public class AccountCreationViewModel : ViewModelBase
    {
        private string _lastName;
        private string _firstName;
        private string _email;
        private string _company;
        private string _password;
        private string _passwordConfirmation;
        private AccountType _accountType;
        private LineOfBusiness? _lineOfBusiness;
        private bool _accountCreationInProgress;
        /// <summary>
        /// Maps a property name to a check that returns a message, or null when the value passes.
        /// Company, AccountType and LineOfBusiness have no entry, so they are never flagged.
        /// </summary>
        private readonly Dictionary<string, Func<string>> _validators;
        private readonly ListChoice[] _linesOfBusiness = ListChoice.GetChoicesForEnum<LineOfBusiness>(true, true);
        private readonly ListChoice[] _accountTypes = ListChoice.GetChoicesForEnum<AccountType>(false, false);
        /// <summary>
        /// Written only by CheckPassword, as the integer value of the computed strength.
        /// </summary>
        private int _passwordScore;
        private PasswordStrength _passwordStrength;

        #region constructor

        public AccountCreationViewModel()
        {
            // Created before any property can change, because every validation writes its result
            // into this instance.
            this.Errors = new DataErrorInfo();

            // Running the Password entry also updates PasswordScore and PasswordStrength. Two null
            // values count as matching for PasswordConfirmation, so an empty form reports the
            // missing password only under Password.
            this._validators = new Dictionary<string, Func<string>>
            {
                {"LastName", () => this.LastName.IsNullOrEmpty() ? Res.LastNameIsMandatory : null},
                {"FirstName", () => this.FirstName.IsNullOrEmpty() ? Res.FirstNameIsMandatory : null},
                {"Email", this.CheckEmail},
                {"Password", this.CheckPassword},
                { "PasswordConfirmation", () => string.Equals(this.Password, this.PasswordConfirmation) ? null : Res.PasswordConfirmationDoesntMatch}
            };
        }

        #endregion

        #region Bound Properties

        public string LastName
        {
            get { return this._lastName; }
            set { this.SetProperty(ref this._lastName, value); }
        }

        public string FirstName
        {
            get { return this._firstName; }
            set { this.SetProperty(ref this._firstName, value); }
        }

        public string Email
        {
            get { return this._email; }
            set { this.SetProperty(ref this._email, value); }
        }

        public string Company
        {
            get { return this._company; }
            set { this.SetProperty(ref this._company, value); }
        }

        public string Password
        {
            get { return this._password; }
            set
            {
                // Re-raising PasswordConfirmation makes the override revalidate it. The mismatch
                // message then appears or clears when the first password changes, not only when
                // the confirmation is edited.
                if (this.SetProperty(ref this._password, value))
                {
                    OnPropertyChanged("PasswordConfirmation");
                }
            }
        }

        public string PasswordConfirmation
        {
            get { return this._passwordConfirmation; }
            set { this.SetProperty(ref this._passwordConfirmation, value); }
        }

        public AccountType AccountType
        {
            get { return this._accountType; }
            set
            {
                // IsProfessional is computed from AccountType, so bindings to it are told to
                // re-read here.
                if (this.SetProperty(ref this._accountType, value))
                    OnPropertyChanged("IsProfessional");
            }
        }

        public LineOfBusiness? LineOfBusiness
        {
            get { return this._lineOfBusiness; }
            set { this.SetProperty(ref this._lineOfBusiness, value); }
        }

        public ListChoice[] LinesOfBusiness { get { return this._linesOfBusiness; } }
        public ListChoice[] AccountTypes { get { return this._accountTypes; } }

        public DataErrorInfo Errors { get; private set; }

        /// <summary>
        /// Changes here still pass through ValidateProperty, which finds no validator for this name
        /// and does nothing.
        /// </summary>
        public int PasswordScore
        {
            get { return this._passwordScore; }
            set { SetProperty(ref this._passwordScore, value); }
        }

        public PasswordStrength PasswordStrength
        {
            get { return this._passwordStrength; }
            set { SetProperty(ref this._passwordStrength, value); }
        }

        public bool IsProfessional { get { return this.AccountType == AccountType.Pro; } }

        public bool AccountCreationInProgress
        {
            get { return this._accountCreationInProgress; }
            set
            {
                // Raises CreationVisualState so the view can switch between the form and the
                // in-progress state.
                if (this.SetProperty(ref this._accountCreationInProgress, value))
                {
                    this.OnPropertyChanged("CreationVisualState");
                }
            }
        }

        public string CreationVisualState
        {
            get { return this.AccountCreationInProgress ? "CreatingAccount" : "FillingForm"; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new DelegateCommand is built on each read. Its can-execute is polled again whenever
        /// CommandManager suggests a requery. Each poll runs every validator silently, including
        /// the password check that sets the strength properties.
        /// </summary>
        [Dependent("CreationVisualState")]
        public System.Windows.Input.ICommand CreateAccountCommand { get { return new DelegateCommand(this.CreateAccount, () => this.ValidateInputData(false) && !this.AccountCreationInProgress); } }

        /// <summary>
        /// Disabled while a request is running, so the view cannot be left before the result comes
        /// back.
        /// </summary>
        public System.Windows.Input.ICommand CancelCommand { get { return new DelegateCommand(this.Cancel, () => !this.AccountCreationInProgress); } }

        #endregion

        #region Command methods

        private void Cancel()
        {
            this.NavigationService.GoBack();
        }

        private void CreateAccount()
        {
            // Runs the checks again with errors shown, so fields the user never touched also get
            // their messages before anything is sent.
            if (this.ValidateInputData(true))
            {
                // Set before the task starts, so both commands turn off and the visual state
                // changes while the request is pending.
                this.AccountCreationInProgress = true;

                // The request is a snapshot taken on the UI thread; later edits to the form do not
                // reach the background call.
                var request = new AccountCreationInfo
                                  {
                                      FirstName = this.FirstName,
                                      LastName = this.LastName,
                                      Email = this.Email,
                                      Password =this.Password,
                                      Company = this.Company,
                                      AccountType = this.AccountType,
                                      LineOfBusiness = this.LineOfBusiness
                                  };
                
                // The continuation has no options, so CompleteCreateAccount runs on the dispatcher
                // scheduler whatever the task's outcome. That lets it set bound properties and
                // show dialogs.
                TaskHelper.StartNew(() => this.SyncService.CreateAccount(request))
                          .ContinueWith(this.CompleteCreateAccount, this.DispatcherService.TaskScheduler);
            }
        }

        #endregion

        private void CompleteCreateAccount(Task t)
        {
            // Cleared first, so the form is usable again after both success and failure.
            this.AccountCreationInProgress = false;

            // Only a task that ran to completion counts as success. A cancelled task has no
            // Exception and falls to the generic message below.
            if (t.Status== TaskStatus.RanToCompletion)
            {
                // The entered credentials are kept in Settings only after the call succeeded.
                this.Settings.Email = this.Email;
                this.Settings.Password = this.Password;

                this.OnAccountCreationSuccessful();
            }
            else
            {
                // A faulted task wraps the thrown exception in an AggregateException, so
                // InnerException carries the message shown to the user.
                string message = t.Exception != null? t.Exception.InnerException.Message : Res.AccountCreationFailed;
                this.DialogService.ShowMessage(message, icon: System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Overridable hook; the default posts AccountCreationSuccessfulEventArgs on the default
        /// messenger with this view model as sender.
        /// </summary>
        protected virtual void OnAccountCreationSuccessful()
        {
            Msg.Default.Post(this, new AccountCreationSuccessfulEventArgs());
        }

        /// <summary>
        /// Builds a new validator for each call. Besides returning the message, it publishes the
        /// strength both as an enum and as its integer score; a valid password yields null.
        /// </summary>
        private string CheckPassword()
        {
            var validator = new PasswordValidator();
            PasswordValidationResult result = validator.Validate(this.Password);
            this.PasswordScore = (int)result.Strength;
            this.PasswordStrength = result.Strength;
            return result.IsValid ? null : result.Error;
        }

        private class PasswordValidator : PasswordValidatorBase
        {
            #region Overrides of PasswordValidatorBase

            /// <summary>
            /// Grades by length and by how many character categories, as counted by the base class,
            /// are present. Example: 3 categories and 9 characters is Medium and valid; 3
            /// categories and 10 characters, or 4 categories and 8, is Strong. 2 categories and 12
            /// characters is Low with only the categories message, and 3 categories and 6
            /// characters is Low with only the length message. A null or empty password stays at
            /// None.
            /// </summary>
            protected override bool GetPasswordStrength(string password, out PasswordStrength strength, out string error)
            {
                strength = PasswordStrength.None;
                var errors = new List<string>();

                if (password.IsNullOrEmpty())
                {
                    errors.Add(Res.PasswordIsMandatory);
                }
                else 
                {
                    // Counts only the categories that have at least one character in the password.
                    int charCategories = this.GetCharCategoryStats(password).Count(kvp => kvp.Value > 0);

                    if ((charCategories >= 3 && password.Length >= 10) ||
                        (charCategories >= 4 && password.Length >= 8))
                    {
                        strength = PasswordStrength.Strong;
                    }
                    else  if (charCategories >= 3 && password.Length >= 8)
                    {
                        strength = PasswordStrength.Medium;
                    }
                    else
                    {
                        strength = PasswordStrength.Low;

                        // Both policy messages can be added together, for example for 2 categories
                        // and 5 characters.
                        if (charCategories < 3)
                        {
                            errors.Add(Res.PasswordPolicyCategories);
                        }

                        if (password.Length < 8)
                        {
                            errors.Add(Res.PasswordPolicyLength);
                        }
                    }
                }

                // Several messages are combined into one, separated by new lines.
                error = errors.Join(Environment.NewLine);
                // Accepts Medium and anything ranked above it; None and Low are rejected.
                return strength >= PasswordStrength.Medium;
            }

            #endregion
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Names without a validator are ignored. A null result removes the field's entry from
        /// Errors.
        /// </summary>
        private void ValidateProperty(string propertyName)
        {
            Func<string> validationFunction;

            if (this._validators.TryGetValue(propertyName, out validationFunction))
            {
                this.Errors[propertyName] = validationFunction();
            }
        }

        /// <summary>
        /// With showErrors false, only the pass/fail result is produced and Errors is left as it
        /// is; this is how the command's can-execute polls. The validator functions run in both
        /// modes.
        /// </summary>
        private bool ValidateInputData(bool showErrors)
        {
            if (showErrors)
            {
                // Clearing first leaves Errors holding exactly the messages from this run.
                this.Errors.Clear();
            }

            bool hasErrors = false;

            foreach (var kvp in this._validators)
            {
                string error = kvp.Value();

                if (showErrors)
                {
                    this.Errors[kvp.Key] = error;
                }

                // Any single non-empty message fails the whole form.
                if (!error.IsNullOrEmpty()) hasErrors = true;
            }

            return !hasErrors;
        }

        private string CheckEmail()
        {
            // Emptiness is checked before format, so a blank field gets the mandatory message
            // rather than the invalid-address one.
            return this.Email.IsNullOrEmpty() ? Res.EmailIsMandatory
                 : !this.Email.IsValidEmail() ? Res.NotAValidEmail
                 : null;
        }

        /// <summary>
        /// The base notification is raised first, and then the field's message is refreshed if the
        /// name has a validator.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            this.ValidateProperty(propertyName);
        }

        #endregion
    }

    /// <summary>
    /// Per-field message store that bindings read through the IDataErrorInfo indexer.
    /// </summary>
    public class DataErrorInfo : ObservableBase, IDataErrorInfo
    {
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        public void Clear()
        {
            this._errors.Clear();
            // An empty property name tells listeners that every property, including all indexer
            // entries, may have changed.
            this.OnPropertyChanged(string.Empty);
        }

        public string this[string columnName]
        {
            get { return this._errors.TryGetValue(columnName, out var result) ? result : null; }
            set
            {
                // Null or empty removes the key, so the dictionary holds only real messages and
                // Error does not join blanks.
                if(value.IsNullOrEmpty())
                    this._errors.Remove(columnName);
                else
                    _errors[columnName] = value;

                this.OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// EmailShareViewModel treats a null or empty result here as having no errors.
        /// </summary>
        public string Error { get { return this._errors.Values.Join(Environment.NewLine); } }

        /// <summary>
        /// Copies through the indexer into a fresh instance, so a caller can edit the copy and then
        /// swap it in as a whole.
        /// </summary>
        public DataErrorInfo Clone()
        {
            var result = new DataErrorInfo();

            foreach (var kvp in this._errors)
            {
                result[kvp.Key] = kvp.Value;
            }

            return result;
        }
    }
}
