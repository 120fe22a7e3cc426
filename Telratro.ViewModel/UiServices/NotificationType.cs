/*
 * Severity levels for notifications; Notify uses Info as its default.
 */
namespace Telratro.ViewModel.UiServices
{
    public enum NotificationType
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
    }
}
