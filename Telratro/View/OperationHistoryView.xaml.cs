using System.Windows.Controls;
using Telratro.ViewModel;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for OperationHistoryView.xaml
    /// </summary>
    public partial class OperationHistoryView : UserControl
    {
        public OperationHistoryView()
        {
            this.InitializeComponent();
        }

        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The view model sorts the history on the server and marks the column and the event.
            var cmd = ((OperationHistoryViewModel)DataContext).SortingCommand;
            if (cmd.CanExecute(e))
            {
                cmd.Execute(e);
            }
        }
    }
}
