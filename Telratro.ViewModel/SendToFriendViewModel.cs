/*
 * Collects a friend's email address and an optional message under a title that carries the product
 * name. Send is enabled only while the address is non-empty and passes IsValidEmail, and it closes
 * the dialog with true. Cancel closes it with false.
 */
using System.Windows.Input;
using Telratro.Core;
using Telratro.Localization;
using Telratro.Utils;
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;

namespace Telratro.ViewModel
{
    public class SendToFriendViewModel : DialogViewModelBase
    {
        #region Properties

        public override string Title
        {
            get
            {
                // The ProductName placeholder in the localized template is filled from
                // SoftwareInfo.ProductName each time the title is read.
                return StringTemplate.Format(
                    LocalizedStrings.SendToFriendTitleFormat,
                    new { ProductName = SoftwareInfo.ProductName });
            }
        }

        private string _friendEmail;

        public string FriendEmail
        {
            get { return _friendEmail; }
            set { SetProperty(ref _friendEmail, value, "FriendEmail"); }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value, "Message"); }
        }

        #endregion

        private bool CanSend()
        {
            // The empty check comes first, so IsValidEmail never sees null or empty input.
            return !_friendEmail.IsNullOrEmpty() && _friendEmail.IsValidEmail();
        }

        #region Commands

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(Cancel); }
        }

        public ICommand SendCommand
        {
            // CanSend gates this command, so Send stays disabled until the address validates.
            // Message is never checked and may stay empty or null.
            get { return new DelegateCommand(Send, CanSend); }
        }

        private void Cancel()
        {
            OnCloseRequested(false);
        }

        private void Send()
        {
            // Only closes the dialog with true. FriendEmail and Message are read by the caller.
            OnCloseRequested(true);
        }

        #endregion
    }
}
