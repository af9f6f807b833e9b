/*
 * Counts the panel's toasts of one severity without storing the number. It re-raises Count and
 * HasNotifications on every change to the panel's toast collection. Cleanup must be called to
 * detach that handler from the collection.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using Mvvm.Core.Notification;

namespace Mvvm.Core.ViewModel {
    public class ToastCount : ViewModelBase {
        private readonly ToastPanelViewModel _vm;

        public ToastCount(ToastPanelViewModel vm, NotificationSeverity severity) {
            this._vm = vm;
            this.Severity = severity;
            this._vm.Toasts.CollectionChanged += this.WhenToastCollectionChanges;
        }

        public int Count {
            get {
                if (this._vm == null || this._vm.Toasts == null) {
                    return 0;
                }

                // The count is rebuilt on each read by scanning all toasts, e.g. toasts of
                // severities Error, Info, Error give 2 for Error.
                return this._vm.Toasts.Count(toast => toast.Severity == this.Severity);
            }
        }

        public bool HasNotifications {
            get {
                return this.Count > 0;
            }
        }

        public NotificationSeverity Severity { get; }

        public override void Cleanup() {
            base.Cleanup();
            this._vm.Toasts.CollectionChanged -= this.WhenToastCollectionChanges;
        }

        /// <summary>
        /// Any add, remove or reset raises both properties, because the handler does not check
        /// which severities changed.
        /// </summary>
        private void WhenToastCollectionChanges(object sender, NotifyCollectionChangedEventArgs e) {
            this.RaisePropertyChanged(() => this.Count);
            this.RaisePropertyChanged(() => this.HasNotifications);
        }
    }
}
