/*
 * Dialog view model that shows a settable, change-notifying Text; the OK command closes the dialog
 * by calling OnCloseRequested with true.
 */
using System.Windows.Input;

using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class CrmMessageViewModel : DialogViewModelBase
    {
        #region Commands

        public ICommand OKCommand { get { return new DelegateCommand(this.OK); } }

        #endregion

        #region Command methods

        private void OK()
        {
            OnCloseRequested(true);
        }

        #endregion

        #region private fields
        private string _text;
        #endregion

        #region public Properties

        public string Text
        {
            get { return this._text; }
            set { SetProperty(ref this._text, value); }
        }

        #endregion
    }
}
