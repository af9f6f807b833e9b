/*
 * Lists the three severities a toast or user notification carries.
 */
namespace Mvvm.Core.Notification
{
    public enum NotificationSeverity
    {
        Success,
        Warning,
        Error
    }
}
