// Stand-in for Hardcodet.Wpf.TaskbarNotification.BalloonIcon (the Hardcodet.NotifyIcon.Wpf package is
// not served): the symbol of a system balloon, with the values of H.NotifyIcon's NotificationIcon.
namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
