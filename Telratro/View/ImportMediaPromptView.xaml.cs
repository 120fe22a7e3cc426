/*
 * Fills the backgroundImageConverter IndexConverter with the three import background images from
 * application resources after InitializeComponent; the order of the Add calls sets each image's
 * index for the converter.
 */
using System.Windows;
using System.Windows.Controls;
using Telratro.UITools.Converters;

namespace Telratro.View
{
    /// <summary>
    /// Interaction logic for ImportMediaPromptView.xaml
    /// </summary>
    public partial class ImportMediaPromptView : UserControl
    {
        public ImportMediaPromptView()
        {
            this.InitializeComponent();
            var converter = (IndexConverter)this.Resources["backgroundImageConverter"];
            converter.Items.Add(Application.Current.Resources["bg_import_01"]);
            converter.Items.Add(Application.Current.Resources["bg_import_02"]);
            converter.Items.Add(Application.Current.Resources["bg_import_03"]);
        }
    }
}
