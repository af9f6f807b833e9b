/*
 * Wraps one notification of any type for a standard EventHandler; it is set once in the
 * constructor.
 */
using System;

namespace Mvvm.Core.Notification
{
    public class NotificationEventArgs<T> : EventArgs
    {
        public NotificationEventArgs(T notification)
        {
            Notification = notification;
        }

        public T Notification { get; }
    }
}
