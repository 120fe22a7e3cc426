using Telratro.UiServices;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml. Its closing is handled by WindowService.
    /// </summary>
    public partial class MainWindow : AppWindowBase
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
