/*
 * Dialog view model built from an access-link event: it shows a localized description and the
 * event's URL, lets the user copy that URL through a clipboard service, or cancel the dialog.
 */
using Telratro.Utils.Text;
using Telratro.ViewModel.UiServices;
using Telratro.Core.Messages;
using Telratro.Localization;
using System.Windows.Input;

namespace Telratro.ViewModel
{
    public class AccessLinkViewModel : DialogViewModelBase
    {
        private string _description;
        private string _url;

        public AccessLinkViewModel(AccessLinkEventArgs e)
        {
            // The event's Name is passed to the format under the key name.
            Description = LocalizedStrings.AccessLinkDescriptionFormat.Format(new { name = e.Name });
            Url = e.Url;
        }

        public override string Title
        {
            get { return LocalizedStrings.AccessLinkTitle; }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        public ICommand CopyToClipboardCommand
        {
            // Each read of this property builds a new command instance.
            get { return new DelegateCommand(CopyToClipboard); }
        }

        public ICommand CancelCommand
        {
            get { return new DelegateCommand(Cancel); }
        }

        void Cancel()
        {
            // Requests closing with false as the result.
            OnCloseRequested(false);
        }

        void CopyToClipboard()
        {
            // The service is looked up on every copy and receives the current Url value.
            GetService<IClipboardService>().SetText(Url);
        }
    }
}
