/*
 * Schedules a delayed local notification with an optional sound, cancels scheduled notifications
 * all at once or by NotificationType, and clears the history.
 */
using System;

namespace FocusBox.Dependencies
{
    public interface INotificator
    {
        void Schedule(string title, string message, TimeSpan delay, bool isSoundEnabled, string soundFileName, NotificationType notificationType);

        void CancelAllScheduled();

        void ClearHistory();

        void CancelScheduledNotification(NotificationType notificationType);
    }
}
