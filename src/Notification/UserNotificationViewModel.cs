/*
 * Subscribes to NotificationHub when built and queues each received notification on the UI thread:
 * the first fills Current, later ones wait by priority, then by arrival. Dismiss promotes the head
 * of the queue or clears Current; a higher priority never displaces the one already shown. Cleanup
 * unsubscribes from the static hub.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Core.Notification
{
    /// <summary>
    /// Shows one user notification at a time; the others wait by priority, then by arrival.
    /// </summary>
    public class UserNotificationViewModel : ViewModelBase
    {
        private readonly List<UserNotification> _waiting = new List<UserNotification>();
        private UserNotification _current;
        private ICommand _dismissCommand;

        public UserNotificationViewModel()
        {
            NotificationHub.UserNotificationRequest += WhenAUserNotificationIsReceived;
        }

        public UserNotification Current
        {
            get { return _current; }
            private set
            {
                // Read before the change: going from one notification straight to another keeps
                // IsVisible true and raises no visibility events.
                var wasVisible = IsVisible;
                if (!Set(ref _current, value))
                {
                    return;
                }

                if (wasVisible != IsVisible)
                {
                    RaisePropertyChanged(nameof(IsVisible));
                    IsVisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ICommand DismissCommand => _dismissCommand ?? (_dismissCommand = new RelayCommand(Dismiss));

        public bool IsVisible => Current != null;

        public event EventHandler IsVisibleChanged;

        public override void Cleanup()
        {
            base.Cleanup();
            NotificationHub.UserNotificationRequest -= WhenAUserNotificationIsReceived;
        }

        private void Dismiss()
        {
            UserNotification next = null;
            // With nothing waiting Current becomes null, which turns IsVisible false.
            if (_waiting.Count > 0)
            {
                next = _waiting[0];
                _waiting.RemoveAt(0);
            }

            Current = next;
        }

        private void Enqueue(UserNotification notification)
        {
            if (Current == null)
            {
                Current = notification;
                return;
            }

            // Behind every waiting notification of the same or a higher priority.
            var index = _waiting.FindLastIndex(n => n.Priority <= notification.Priority) + 1;
            // Example: waiting High a, Normal b, Low c and a new Normal d: the last match is b at
            // 1, so d goes in at 2, before c. A High among only Low ones gets -1 + 1 = 0, the
            // front.
            _waiting.Insert(index, notification);
        }

        private void WhenAUserNotificationIsReceived(object sender, NotificationEventArgs<UserNotification> e)
        {
            // _waiting has no lock, so every change to it is kept on the UI thread through
            // BeginInvokeOnUI.
            System.Mvvm.Current.BeginInvokeOnUI(() => Enqueue(e.Notification));
        }
    }
}
