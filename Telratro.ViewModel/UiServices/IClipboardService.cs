/*
 * Abstraction for placing text on the clipboard from view models.
 */
namespace Telratro.ViewModel.UiServices
{
    public interface IClipboardService
    {
        void SetText(string text);
    }
}
