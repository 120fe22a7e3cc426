/*
 * Forwards clicks on any Hyperlink inside the message box view to the MessageBoxViewModel's
 * LinkCommand, with the link's Name as the parameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Telratro.ViewModel;
namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView()
        {
            this.InitializeComponent();
            // Registered on the control itself, so it catches Hyperlink.Click bubbling up from
            // every nested hyperlink.
            AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(Hyperlink_Clicked));
        }

        private void Hyperlink_Clicked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MessageBoxViewModel;
            if (viewModel != null)
            {
                var link = e.OriginalSource as Hyperlink;
                if (link != null)
                {
                    var cmd = viewModel.LinkCommand;
                    // Nothing runs if the DataContext is not a MessageBoxViewModel, the source is
                    // not a Hyperlink, or the command refuses that name.
                    if (cmd != null && cmd.CanExecute(link.Name))
                    {
                        cmd.Execute(link.Name);
                    }
                }
            }
        }
    }
}
