/*
 * Shows notifications with a severity, an optional title and timeout, and click or close
 * callbacks. Notifications can be reset by key or all at once.
 */
#region

using System;

#endregion

namespace Telratro.ViewModel.UiServices
{
    public interface INotificationService {
        void Notify(string text, NotificationType type = NotificationType.Info, string title = null, bool force = false, Action clickAction = null,
            Action closeAction = null, int? timeout = null);

        void Reset(string notificationKey);
        void ResetAll();
    }
}
