/*
 * Backs a password prompt with OK and Cancel buttons. OK starts disabled and is enabled only while
 * the password is non-empty.
 */
using Telratro.Utils;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class PasswordPromptViewModel : DialogViewModelBase
    {
        private readonly DialogButton _okButton;

        public PasswordPromptViewModel()
        {
            _okButton = AddOKButton();
            _okButton.IsEnabled = false;
            AddCancelButton();
        }

        private string _prompt;
        public string Prompt
        {
            get { return _prompt; }
            set { SetProperty(ref _prompt, value, "Prompt"); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                // Clearing the password disables OK again, so it follows each edit.
                if (SetProperty(ref _password, value, "Password"))
                    _okButton.IsEnabled = !_password.IsNullOrEmpty();
            }
        }
    }
}
