/*
 * Fills the imageSelector IndexConverter with the three guided tour images from application
 * resources once InitializeComponent has created it; the order of the Add calls sets each image's
 * index.
 */
using System.Windows;
using System.Windows.Controls;
using Telratro.UITools.Converters;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for GuidedTourView.xaml
    /// </summary>
    public partial class GuidedTourView : UserControl
    {
        public GuidedTourView()
        {
            this.InitializeComponent();
            var converter = (IndexConverter)this.Resources["imageSelector"];
            converter.Items.Add(Application.Current.Resources["guided_tour_01"]);
            converter.Items.Add(Application.Current.Resources["guided_tour_02"]);
            converter.Items.Add(Application.Current.Resources["guided_tour_03"]);
        }
    }
}
