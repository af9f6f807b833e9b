using System;

namespace Mvvm.Core.Notification
{
    /// <summary>
    /// Notifications are raised on the sender's thread; receivers move to the UI thread themselves.
    /// </summary>
    public static class NotificationHub
    {
        public static void Send(ToastNotification notification)
        {
            ToastNotificationRequest?.Invoke(null, new NotificationEventArgs<ToastNotification>(notification));
        }

        public static void Send(UserNotification notification)
        {
            UserNotificationRequest?.Invoke(null, new NotificationEventArgs<UserNotification>(notification));
        }

        public static event EventHandler<NotificationEventArgs<ToastNotification>> ToastNotificationRequest;

        public static event EventHandler<NotificationEventArgs<UserNotification>> UserNotificationRequest;
    }
}
