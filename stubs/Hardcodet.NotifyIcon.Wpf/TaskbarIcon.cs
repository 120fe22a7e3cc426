// Stand-in for Hardcodet.Wpf.TaskbarNotification.TaskbarIcon (the Hardcodet.NotifyIcon.Wpf package is
// not served): the served H.NotifyIcon.Wpf's TaskbarIcon, which has the balloon events,
// SupportsCustomToolTips and ShowCustomBalloon, plus ShowBalloonTip, handed on to its ShowNotification.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// Shows a system balloon with <paramref name="title"/>, <paramref name="message"/> and the
        /// symbol of <paramref name="symbol"/>.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
