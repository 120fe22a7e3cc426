/*
 * Copies text onto the WPF system clipboard behind the IClipboardService interface.
 */
using System.Windows;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    class ClipboardService : IClipboardService
    {
        public void SetText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
