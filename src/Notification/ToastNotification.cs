/*
 * Holds one toast for a panel to show: Caption and Message can change and raise Changed, Severity
 * and TimeStamp are fixed, and Dismiss marks it and raises DismissRequested for whoever shows it.
 */
using System;
using System.Windows.Input;

namespace Mvvm.Core.Notification
{
    public class ToastNotification
    {
        private string _caption;
        private string _message;

        public ToastNotification(string caption, string message, NotificationSeverity severity)
        {
            // Fields are set directly, so constructing a toast raises no Changed.
            _caption = caption;
            _message = message;
            Severity = severity;
            // Local time at construction; later edits to Caption or Message leave it unchanged.
            TimeStamp = DateTime.Now;
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                // Raised on every set, even with an equal value; one Changed event serves both
                // Caption and Message.
                RaiseChanged();
            }
        }

        /// <summary>
        /// Run by the toast panel's ShowNotificationInfoCommand instead of raising a user notification.
        /// </summary>
        public ICommand Command { get; set; }

        public bool IsDismissed { get; private set; }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaiseChanged();
            }
        }

        public NotificationSeverity Severity { get; }

        /// <summary>
        /// Null or not positive: the toast panel picks the timeout.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        public DateTime TimeStamp { get; }

        public void Dismiss()
        {
            // A repeated Dismiss raises DismissRequested again; IsDismissed stays true.
            IsDismissed = true;
            DismissRequested?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Changed;

        public event EventHandler DismissRequested;
    }
}
