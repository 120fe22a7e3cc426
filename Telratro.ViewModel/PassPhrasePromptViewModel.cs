/*
 * Holds the pass phrase typed into a prompt. OK closes the dialog with true only when the phrase
 * is not empty and no work is in progress, and Cancel closes it with false. The phrase is not
 * checked against anything here. KeyIsInvalid is only ever cleared in this class.
 */
using System.Windows.Input;
using Telratro.Utils;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class PassPhrasePromptViewModel : DialogViewModelBase
    {
        #region Properties

        private string _passPhrase;
        public string PassPhrase
        {
            get { return _passPhrase; }
            set { SetProperty(ref _passPhrase, value, "PassPhrase"); }
        }

        private bool _keyIsInvalid;
        public bool KeyIsInvalid
        {
            get { return _keyIsInvalid; }
            set { SetProperty(ref _keyIsInvalid, value, "KeyIsInvalid"); }
        }

        private bool _working;
        public bool Working
        {
            get { return _working; }
            set
            {
                // CanValidate reads Working, so each change asks WPF to re-evaluate whether OK is
                // enabled.
                if (SetProperty(ref _working, value, "Working"))
                    CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion

        #region Commands

        public ICommand OKCommand
        {
            // A new command is built on each read, with CanValidate as its availability check.
            get { return new DelegateCommand(Validate, CanValidate); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(Cancel); }
        }

        private void Cancel()
        {
            OnCloseRequested(false);
        }

        private bool CanValidate()
        {
            // An empty pass phrase cannot be submitted, and neither can one entered while work is
            // in progress.
            return !Working && !PassPhrase.IsNullOrEmpty();
        }

        private void Validate()
        {
            // Checked again here because Execute can be reached without CanExecute being
            // consulted. An empty phrase then leaves the dialog open.
            if (!CanValidate())
                return;

            // Clears the earlier "invalid" flag before closing, so a reopened prompt starts
            // without the error.
            KeyIsInvalid = false;

            OnCloseRequested(true);
        }

        #endregion
    }
}
