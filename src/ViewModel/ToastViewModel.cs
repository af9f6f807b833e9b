/*
 * Wraps one ToastNotification for display and forwards its caption, message, severity and
 * timestamp. It re-raises Caption, Message and IsMessageUnique whenever the notification reports a
 * change. Dismissal from RemoveCommand or from the notification's DismissRequested event calls the
 * owner's action, which in the panel is DismissToast. Cleanup detaches both notification handlers,
 * and it must run when the toast is dropped because the notification's events reference this
 * instance.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Mvvm.Core.Notification;

namespace Mvvm.Core.ViewModel {
    public sealed class ToastViewModel : ViewModelBase {
        private readonly Action<ToastViewModel> _dismissAction;

        private ICommand _removeCommand;

        /// <summary>
        /// Both arguments are required, and the handlers attached here are detached only by
        /// Cleanup.
        /// </summary>
        public ToastViewModel(ToastNotification notification, Action<ToastViewModel> dismissAction) {
            if (notification == null) {
                throw new ArgumentNullException(nameof(notification));
            }

            if (dismissAction == null) {
                throw new ArgumentNullException(nameof(dismissAction));
            }

            this.Notification = notification;
            _dismissAction = dismissAction;
            this.Notification.Changed += this.WhenNotificationChanges;
            this.Notification.DismissRequested += this.WhenNotificationDismissRequested;
        }

        public string Caption {
            get {
                return this.Notification.Caption;
            }
        }

        /// <summary>
        /// E.g. caption and message both "Saved" give false, and a null message gives false.
        /// </summary>
        public bool IsMessageUnique {
            get {
                return this.Message != null && this.Message != this.Caption;
            }
        }

        public string Message {
            get {
                return this.Notification.Message;
            }
        }

        public ToastNotification Notification { get; }

        public ICommand RemoveCommand {
            get {
                return this._removeCommand ?? (this._removeCommand = new StrongRelayCommand(this.Dismiss));
            }
        }

        public NotificationSeverity Severity {
            get {
                return this.Notification.Severity;
            }
        }

        public DateTime TimeStamp {
            get {
                return this.Notification.TimeStamp;
            }
        }

        public override void Cleanup() {
            base.Cleanup();
            this.Notification.Changed -= this.WhenNotificationChanges;
            this.Notification.DismissRequested -= this.WhenNotificationDismissRequested;
        }

        private void Dismiss() {
            _dismissAction.Invoke(this);
        }

        private void WhenNotificationChanges(object sender, EventArgs e) {
            this.RaisePropertyChanged(() => this.Caption);
            this.RaisePropertyChanged(() => this.Message);
            this.RaisePropertyChanged(() => this.IsMessageUnique);
        }
        private void WhenNotificationDismissRequested(object sender, EventArgs e) {
            this.Dismiss();
        }
    }
}
