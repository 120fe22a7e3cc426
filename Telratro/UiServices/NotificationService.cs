/*
 * Shows tray balloon notifications and stores the click and close callbacks for the current
 * balloon. Each tray event handler reads its callback, clears the stored callbacks and then
 * invokes it, so a callback runs at most once. It also means a Notify call made from inside the
 * callback is not cleared afterwards. Each Notify replaces the callbacks of any earlier balloon.
 * Reset and ResetAll remove notification records from the sync database.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Hardcodet.Wpf.TaskbarNotification;
using Telratro.Core;
using Telratro.Core.Data;
using Telratro.Utils;
using Telratro.View;
using Telratro.ViewModel.UiServices;

namespace Telratro.UiServices
{
    internal class NotificationService : INotificationService
    {
        private readonly TaskbarIcon _taskBarIcon;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IDatabaseFactory _dbFactory;
        private Action _balloonShownHandler;
        private Action _balloonCloseAction;
        private Action _balloonClickAction;


        public NotificationService(TaskbarIcon taskBarIcon)
        {
            _taskBarIcon = taskBarIcon;
            _settingsProvider = ServiceLocator.Instance.GetService<ISettingsProvider>();
            _dbFactory = ServiceLocator.Instance.GetService<IDatabaseFactory>();

            _taskBarIcon.TrayBalloonTipShown += TrayBalloonTipShown;
            _taskBarIcon.TrayBalloonTipClosed += TrayBalloonTipClosed;
            _taskBarIcon.TrayBalloonTipClicked += TrayBalloonTipClicked;
        }

        private void TrayBalloonTipClicked(object sender, RoutedEventArgs e)
        {
            var handler = _balloonClickAction;
            // A click clears the close callback too, so closing a balloon after clicking it does
            // not also run closeAction.
            _balloonCloseAction = _balloonClickAction = null;
            handler?.Invoke();
        }
        private void TrayBalloonTipClosed(object sender, RoutedEventArgs e)
        {
            var handler = _balloonCloseAction;
            _balloonCloseAction = _balloonClickAction = null;
            handler?.Invoke();
        }
        private void TrayBalloonTipShown(object sender, RoutedEventArgs e)
        {
            var handler = _balloonShownHandler;
            _balloonShownHandler = null;
            handler?.Invoke();
        }

        public void Notify(string text,
            NotificationType type,
            string title = null,
            bool force = false,
            Action clickAction = null,
            Action closeAction = null,
            int? timeout = null)
        {
            if (!_taskBarIcon.Dispatcher.CheckAccess())
            {
                // Calls from other threads are queued asynchronously and return at once, so the
                // notification may appear after Notify returns.
                _taskBarIcon.Dispatcher.BeginInvoke(() => Notify(text, type, title, force, clickAction, closeAction, timeout));
                return;
            }

            // With force set, the balloon is shown even when the user has turned notifications
            // off.
            if (!force && !_settingsProvider.Settings.ShowNotifications) 
                return;
            
            title = title ?? SoftwareInfo.ProductName;

            _balloonClickAction = clickAction;
            _balloonCloseAction = closeAction;
            if (_taskBarIcon.SupportsCustomToolTips)
            {
                var balloon = new CustomBalloon() { Title = title, Text = text, Type = type };
                balloon.ClosedByUser += TrayBalloonTipClosed;
                balloon.Clicked += TrayBalloonTipClicked;
                // Custom balloons close after timeout milliseconds, 5000 by default. The
                // ClosedByUser and Clicked events are routed to the same handlers as the tray
                // events.
                _taskBarIcon.ShowCustomBalloon(balloon, PopupAnimation.Fade, timeout ?? 5000);
            }
            else
            { 
                // The standard balloon path relies on NotificationType values matching BalloonIcon
                // values. The timeout is not used in this path.
                var balloonIcon = (BalloonIcon)type;
                _taskBarIcon.ShowBalloonTip(title, text, balloonIcon);
            }
        }

        public void Reset(string notificationKey)
        {
            // Deletes the stored notification record under notificationKey from the sync
            // database's Notifications store.
            _dbFactory.GetSyncDatabase().Notifications.Delete(notificationKey);
        }

        public void ResetAll()
        {
            _dbFactory.GetSyncDatabase().Notifications.Clear();
        }
    }
}
