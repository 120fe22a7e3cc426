/*
 * Backs a proxy credentials dialog that is prefilled from the event that requested it. The prompt
 * text comes from a localized template formatted against the event args. When the event's Error
 * flag is set, an invalid-credentials message is shown. OK closes with a true result only once the
 * user name and password are both non-empty; the domain may stay empty.
 */
using System.Windows.Input;
using Telratro.Core.Messages;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class ProxyCredentialsPromptViewModel : DialogViewModelBase
    {
        #region Fields

        private string _promptText;
        private string _userName;
        private string _password;
        private string _domain;
        private string _errorMessage;

        #endregion

        #region Constructor

        public ProxyCredentialsPromptViewModel(ProxyCredentialsPromptEventArgs e)
        {
            // Binding the OK button to OKCommand lets CanAccept decide whether the button can be
            // used.
            AddOKButton().Command = OKCommand;
            AddCancelButton();

            // The event object itself is the template's value source.
            PromptText = StringTemplate.Format(LocalizedStrings.ProxyCredentialsPromptFormat, e);
            UserName = e.UserName;
            Password = e.Password;
            Domain = e.Domain;
            ErrorMessage = e.Error ? LocalizedStrings.InvalidUserNameOrPasswordErrorText : null;
        }

        #endregion

        #region Properties

        public string PromptText
        {
            get { return _promptText; }
            set { SetProperty(ref _promptText, value, "PromptText"); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value, "UserName"); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value, "Password"); }
        }

        public string Domain
        {
            get { return _domain; }
            set { SetProperty(ref _domain, value, "Domain"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Unlike the other setters, this one raises a change notice even when the value is
                // unchanged.
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public ICommand OKCommand
        {
            get { return new DelegateCommand(Accept, CanAccept); }
        }

        #endregion

        #region Private methods

        private bool CanAccept()
        {
            // Domain is deliberately not required.
            return !UserName.IsNullOrEmpty() && !Password.IsNullOrEmpty();
        }

        private void Accept()
        {
            OnCloseRequested(true);
        }

        #endregion
    }
}
