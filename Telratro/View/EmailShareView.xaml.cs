using System.Linq;
using System.Windows.Controls;
using Telratro.UITools.Controls;
using Telratro.Utils;
using Telratro.ViewModel;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for EmailShareView.xaml
    /// </summary>
    public partial class EmailShareView : UserControl
    {
        public EmailShareView()
        {
            this.InitializeComponent();
        }

        private void Recipients_ItemValidating(object sender, ListInputItemValidationEventArgs e)
        {
            // A typed e-mail address becomes a recipient; other text stays marked in the box.
            var email = e.Text.Trim();
            e.IsValid = email.IsValidEmail();
            e.Value = new ContactViewModel { Email = email };
        }

        private void Recipients_SuggestionsRequested(object sender, ListInputSuggestionsRequestedEventArgs e)
        {
            // Contacts stays null until the view model has them from the server.
            var contacts = ((EmailShareViewModel)DataContext).Contacts;
            if (contacts != null)
                e.Suggestions = contacts.Where(c => c.IsMatch(e.Text)).ToList();
        }
    }
}
