namespace Mvvm.Core.Notification
{
    /// <summary>
    /// A smaller value is a higher priority.
    /// </summary>
    public enum NotificationPriority
    {
        High,
        Normal,
        Low
    }
}
