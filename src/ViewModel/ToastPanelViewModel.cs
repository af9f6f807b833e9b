/*
 * Holds the toast panel's state and the flow of notifications through it. Each NotificationHub
 * request is logged, then queued to the UI thread and inserted at the front of Toasts, which is
 * capped at MaxToastCount entries and whose first item is Current. An insert shows the panel and,
 * with AutoPopout, pops it out and starts a background wait for that notification. When the wait
 * ends by timeout or dismissal, the panel may pop back in and, with RemoveOnDismiss, the toast is
 * removed through RemoveToast, which edits the collection on the UI thread. One ToastCount per
 * severity observes Toasts, and Cleanup detaches the hub handler and cleans up every toast and
 * count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mvvm.Core.Notification;

namespace Mvvm.Core.ViewModel
{
    public class ToastPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Seconds. It is AutoHideTimeout's fallback and the base of the per-toast timeouts chosen
        /// in StartWarningTimer.
        /// </summary>
        private const double DefaultTimeout = 5.25;

        /// <summary>
        /// InsertToast drops entries from the end of Toasts, where the oldest sit, until at most
        /// this many remain.
        /// </summary>
        public const int MaxToastCount = 20;

        /// <summary>
        /// Null until set, so AutoHideTimeout falls back to DefaultTimeout.
        /// </summary>
        private TimeSpan? _autoHideTimeout;

        private ICommand _clearWarningsCommand;

        private ICommand _dismissCommand;

        /// <summary>
        /// Notification whose wait started most recently. A finished wait pops the panel in only
        /// when its notification is this one or the Current toast's.
        /// </summary>
        private ToastNotification _lastToast;

        private ICommand _mouseDownCommand;

        private RelayCommand _showNotificationInfoCommand;

        private bool _showPanel;

        private IList<ToastCount> _toastCounts;

        private ICommand _toggleVisibilityCommand;

        private bool _isOut;

        private readonly object _locker = new object();

        public event EventHandler<bool> IsOutChanged;

        public bool AutoPopout { get; set; } = true;

        public bool AutoHideActive
        {
            get
            {
                lock (_locker)
                {
                    return false;
                }
            }
        }

        public TimeSpan AutoHideTimeout
        {
            get
            {
                // By default this is 5.25 s.
                return _autoHideTimeout ?? TimeSpan.FromSeconds(DefaultTimeout);
            }

            set
            {
                // Zero or negative spans are rejected, e.g. TimeSpan.Zero throws.
                if (value.TotalMilliseconds <= 0.0)
                {
                    throw new InvalidOperationException();
                }

                _autoHideTimeout = value;
            }
        }

        public ICommand ClearWarningsCommand
        {
            get
            {
                return this._clearWarningsCommand ?? (this._clearWarningsCommand = new StrongRelayCommand(this.ClearWarnings));
            }
        }

        /// <summary>
        /// Newest toast, because InsertToast inserts at index 0, and null when Toasts is empty.
        /// </summary>
        public ToastViewModel Current { get { return Toasts.FirstOrDefault(); } }

        public ICommand DismissCommand
        {
            get
            {
                return this._dismissCommand ?? (this._dismissCommand = new RelayCommand(this.DismissToast));
            }
        }

        /// <summary>
        /// Toasts does not raise this itself, so InsertToast, RemoveToast and ClearWarnings raise
        /// it after changing the collection.
        /// </summary>
        public bool HasToastNotifications
        {
            get
            {
                return this.Toasts.Count > 0;
            }
        }

        public bool IsOut
        {
            get
            {
                return this._isOut;
            }

            set
            {
                // Set returns false for an equal value, so IsOutChanged fires only on a real
                // change.
                if (Set(ref this._isOut, value))
                {
                    this.RaiseIsOutChanged(value);
                }
            }
        }

        public ILog Logger { get; }

        public string Message
        {
            get
            {
                if (Current == null)
                {
                    return null;
                }

                // A message that only repeats the caption, or an empty one, yields null, so only a
                // distinct message comes through.
                if (Current.Message == Current.Caption)
                {
                    return null;
                }

                if (String.IsNullOrEmpty(Current.Message))
                {
                    return null;
                }

                return Current.Message;
            }
        }

        public bool RemoveOnDismiss { get; set; } = true;

        public ICommand MouseDownCommand
        {
            get
            {
                return this._mouseDownCommand ?? (this._mouseDownCommand = new StrongRelayCommand(() => this.DisableTimer()));
            }

            set
            {
                this._mouseDownCommand = value;
                this.RaisePropertyChanged(() => this.MouseDownCommand);
            }
        }

        public ICommand ShowNotificationInfoCommand
        {
            get
            {
                return this._showNotificationInfoCommand ?? (this._showNotificationInfoCommand = new RelayCommand(this.ShowNotificationInfo, this.CanShowNotificationInfo));
            }
        }

        public bool ShowPanel
        {
            get
            {
                return this._showPanel;
            }

            set
            {
                this._showPanel = value;
                this.RaisePropertyChanged(() => this.ShowPanel);
            }
        }

        /// <summary>
        /// Edited on the UI thread, and each ToastCount listens to its CollectionChanged.
        /// </summary>
        public ObservableCollection<ToastViewModel> Toasts { get; } = new ObservableCollection<ToastViewModel>();

        public IList<ToastCount> ToastCounts
        {
            get
            {
                return this._toastCounts;
            }

            set
            {
                this._toastCounts = value;
                this.RaisePropertyChanged(() => this.ToastCounts);
            }
        }

        public ICommand ToggleVisibilityCommand
        {
            get
            {
                return this._toggleVisibilityCommand ?? (this._toggleVisibilityCommand = new RelayCommand(this.ToggleVisibility, this.CanToggleVisibility));
            }
        }

        public ToastPanelViewModel()
        {
            // The counts are built before any toast exists, one for each NotificationSeverity
            // value.
            this.ToastCounts = new List<ToastCount>();
            var severities = Enum.GetValues(typeof(NotificationSeverity));
            foreach (var severity in severities)
            {
                this.ToastCounts.Add(new ToastCount(this, (NotificationSeverity) severity));
            }

            // In design mode a sample toast is inserted instead of subscribing to the hub, so no
            // logger is fetched and no real notification arrives.
            if (this.IsInDesignMode)
            {
                var toast = new ToastNotification("TESTING", $"Test data {DateTime.Now:HH:mm:ss}", NotificationSeverity.Success);
                this.InsertToast(toast);
            }
            else
            {
                this.ShowPanel = false;
                this.IsOut = false;

                // Logger stays null without a container, and WhenAToastNotificationIsReceived then
                // skips logging.
                if (System.Mvvm.Current?.Ioc != null)
                {
                    this.Logger = System.Mvvm.Current.Ioc.Get<ILog>();
                }

                NotificationHub.ToastNotificationRequest += this.WhenAToastNotificationIsReceived;
            }
        }

        private bool CanShowNotificationInfo()
        {
            var toast = this.Current;
            if (toast == null)
            {
                return false;
            }

            // A current toast is required, and then it is enough for it to have non-blank message
            // text or for DismissCommand to be executable.
            return !string.IsNullOrWhiteSpace(toast.Message) || this.DismissCommand.CanExecute(null);
        }

        private bool CanToggleVisibility()
        {
            return true;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            this.DisableTimer();
            // The hub event is accessed through its type, so it holds this instance until the
            // handler is removed here.
            NotificationHub.ToastNotificationRequest -= this.WhenAToastNotificationIsReceived;

            foreach (var toast in Toasts)
            {
                toast.Cleanup();
            }

            foreach (var toastCount in ToastCounts)
            {
                toastCount.Cleanup();
            }
        }

        /// <summary>
        /// Removes every toast regardless of severity, on the calling thread, then resets the panel
        /// state directly.
        /// </summary>
        private void ClearWarnings()
        {
            if (this.Toasts == null)
            {
                return;
            }
            // A copy is iterated because removing from Toasts while enumerating it would throw.
            var toasts = new List<ToastViewModel>(this.Toasts);

            foreach (var toast in toasts)
            {
                toast.Cleanup();
                this.Toasts.Remove(toast);
            }

            this.DisableTimer();
            this.IsOut = false;
            this.ShowPanel = false;
            this.RaisePropertyChanged(() => this.HasToastNotifications);
            this.RaisePropertyChanged(() => this.Current);
            this.RaisePropertyChanged(() => this.Message);
        }

        private void DisableTimer()
        {
            lock (_locker)
            {
            }
        }

        /// <summary>
        /// Dismisses Current; with an empty panel Current is null and RemoveToast returns at once.
        /// </summary>
        public void DismissToast() {
            DismissToast(Current);
        }
        /// <summary>
        /// Given to each ToastViewModel as its dismiss action. It does nothing when RemoveOnDismiss
        /// is false, leaving the toast listed.
        /// </summary>
        private void DismissToast(ToastViewModel toast)
        {
            if (RemoveOnDismiss) {
                this.RemoveToast(toast);
            }
        }

        public void InsertToast(ToastNotification notification)
        {
            // Index 0 makes the new toast Current, and the Current and Message notifications
            // follow at once so bindings move to it.
            this.Toasts.Insert(0, new ToastViewModel(notification, this.DismissToast));
            this.RaisePropertyChanged(() => this.HasToastNotifications);
            this.RaisePropertyChanged(() => this.Current);
            this.RaisePropertyChanged(() => this.Message);
            this._showNotificationInfoCommand?.RaiseCanExecuteChanged();

            // E.g. with 20 toasts listed, a 21st insert removes the toast now at index 20.
            while (this.Toasts.Count > MaxToastCount)
            {
                this.Toasts.RemoveAt(this.Toasts.Count - 1);
            }

            this.ShowPanel = true;
            // Every popped-out insert starts its own wait, and earlier waits keep running
            // alongside it.
            if (this.AutoPopout)
            {
                this.IsOut = true;
                this.StartWarningTimer(notification);
            }
        }

        protected virtual void RaiseIsOutChanged(bool state)
        {
            this.IsOutChanged?.Invoke(this, state);
        }

        public void RemoveToast(ToastViewModel notification)
        {
            if (notification == null)
            {
                return;
            }
            this.DisableTimer();
            // Cleanup runs on the calling thread before the removal is queued, so the toast stops
            // handling notification events at once.
            notification.Cleanup();

            System.Mvvm.Current.InvokeOnUI(() => {
                this.Toasts.Remove(notification);

                // HasToastNotifications can only turn false here, so it is re-raised only when the
                // last toast goes.
                if (this.Toasts.Count == 0)
                {
                    this.ShowPanel = false;
                    this.IsOut = false;
                    this.RaisePropertyChanged(() => this.HasToastNotifications);
                }
                this.RaisePropertyChanged(() => this.Current);
                this.RaisePropertyChanged(() => this.Message);
            });
        }

        private void ShowNotificationInfo()
        {
            // Current is non-null when this runs through the command, because
            // CanShowNotificationInfo requires it.
            var toast = this.Current;
            if (string.IsNullOrWhiteSpace(toast.Message))
            {
                return;
            }

            // The notification's own command takes precedence. Otherwise the message is re-sent as
            // a high-priority UserNotification, and in both cases the panel pops in.
            if (toast.Notification.Command != null)
            {
                toast.Notification.Command.Execute(null);
            }
            else
            {
                UserNotification.Send(toast.Message, toast.Caption, toast.Severity, NotificationPriority.High);
            }
            this.IsOut = false;
        }

        private void StartWarningTimer(ToastNotification notification)
        {
            this._lastToast = notification;
            lock (_locker)
            {
                Task.Run(() => {
                    TimeSpan timeout;
                    // The timeout is chosen in order. A positive per-notification Timeout wins.
                    // Otherwise a notification with a command gets 7.875 s (5.25 × 1.5) when
                    // AutoHideTimeout is at most 5.25 s. Otherwise an AutoHideTimeout within 0.1 s
                    // of 7.875 s becomes 5.25 s, and any other value is used as is. With defaults
                    // and no command, the last branch gives 5.25 s.
                    if (notification.Timeout.HasValue && notification.Timeout.Value > TimeSpan.Zero) {
                        timeout = notification.Timeout.Value;
                    } else {
                        if (notification.Command != null && AutoHideTimeout <= TimeSpan.FromSeconds(DefaultTimeout)) {
                            // the notification has a command, so it might be intended to be clickable
                            timeout = TimeSpan.FromSeconds(DefaultTimeout*1.5);
                        } else if (Math.Abs(AutoHideTimeout.TotalSeconds-DefaultTimeout*1.5) < 0.1) {
                            timeout = TimeSpan.FromSeconds(DefaultTimeout);
                        } else {
                            timeout = AutoHideTimeout;
                        }
                    }

                    // The 2 s extra applies only when Timeout is null, not when it is zero or
                    // negative. E.g. a default Error with no command waits 7.25 s.
                    if (notification.Severity == NotificationSeverity.Error && notification.Timeout == null) {
                        // give extra time for Error severity
                        timeout = timeout.Add(TimeSpan.FromSeconds(2.0));
                    }

                    // Polling about every 100 ms lets a dismissed notification end the wait early
                    // instead of after the full timeout.
                    var sw = Stopwatch.StartNew();
                    while (sw.Elapsed < timeout) {
                        Task.Delay(100).Wait(timeout);
                        if (notification.IsDismissed) {
                            break;
                        }
                    }
                    // The toasts are read and changed on the UI thread, where they are inserted.
                    System.Mvvm.Current.BeginInvokeOnUI(() => {
                        if (notification == this.Current?.Notification || this._lastToast == notification)
                        {
                            this.IsOut = false;
                        }

                        // The toast is matched by notification, and nothing is found if it was
                        // already removed or trimmed from Toasts.
                        if (RemoveOnDismiss) {
                            // dismiss the toast after the given timeout
                            foreach (var toast in this.Toasts.ToArray()) {
                                if (toast.Notification == notification) {
                                    this.RemoveToast(toast);
                                    break;
                                }
                            }
                        }
                    });
                });
            }
        }

        private void ToggleVisibility()
        {
            this.IsOut = !this.IsOut;
            this.DisableTimer();
        }

        /// <summary>
        /// Runs on whichever thread raised the hub event, so it only logs there and queues
        /// InsertToast to the UI thread. Error and Warning are logged at warn level, other
        /// severities at debug.
        /// </summary>
        private void WhenAToastNotificationIsReceived(object sender, NotificationEventArgs<ToastNotification> e)
        {
            if (this.Logger != null)
            {
                if (e.Notification.Severity == NotificationSeverity.Error || e.Notification.Severity == NotificationSeverity.Warning)
                {
                    this.Logger.Warn($"TOAST {e.Notification.Severity}: {e.Notification.Caption} - {e.Notification.Message}");
                }
                else
                {
                    this.Logger.Debug($"TOAST {e.Notification.Severity}: {e.Notification.Caption} - {e.Notification.Message}");
                }
            }

            System.Mvvm.Current.BeginInvokeOnUI(() => this.InsertToast(e.Notification));
        }
    }
}
