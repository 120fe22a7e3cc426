/*
 * Tracks the current view model and a back history, which a navigation can choose to skip.
 */
namespace Telratro.ViewModel.UiServices
{
    public interface INavigationService
    {
        ViewModelBase Current { get; }
        void NavigateTo(ViewModelBase destination, bool keepCurrentInHistory = true);
        ViewModelBase GoBack();
        void ClearHistory();
    }
}
