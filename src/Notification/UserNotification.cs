/*
 * Holds an immutable user notification and sends it through NotificationHub.
 */
namespace Mvvm.Core.Notification
{
    /// <summary>
    /// A notification the user has to dismiss, shown by UserNotificationViewModel as an overlay.
    /// </summary>
    public class UserNotification
    {
        /// <summary>
        /// Message comes before caption here, the reverse of ToastNotification's constructor.
        /// </summary>
        public UserNotification(string message, string caption, NotificationSeverity severity, NotificationPriority priority)
        {
            Message = message;
            Caption = caption;
            Severity = severity;
            Priority = priority;
        }

        public string Caption { get; }

        public string Message { get; }

        public NotificationPriority Priority { get; }

        public NotificationSeverity Severity { get; }

        public static void Send(string message, string caption, NotificationSeverity severity, NotificationPriority priority)
        {
            // The hub raises nothing when no handler is attached, so a notification sent with no
            // UserNotificationViewModel alive is not kept anywhere.
            NotificationHub.Send(new UserNotification(message, caption, severity, priority));
        }
    }
}
