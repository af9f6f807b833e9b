/*
 * Represents a modal progress dialog request that carries status text, a progress value, an
 * indeterminate flag and an optional cancel command, and raises an event whenever status or
 * progress is assigned. When shown, it hands itself to its ProgressViewModel through OnLoad, which
 * subscribes to those events. It also sends a WorkingMessage that stays open until the dialog is
 * hidden. Cancellation goes through Hide(bool), which records Cancelled before hiding.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Mvvm.Core.Notification;

namespace Mvvm.Core.ViewModel
{
    public class ProgressMessage : ScreenChangeMessage<ProgressViewModel>
    {
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler                           StatusChanged;

        private int            _progress;
        private string         _status;
        private WorkingMessage _workingMessage;

        public ProgressMessage(string status = null, bool indeterminant = true, NotificationPriority priority = NotificationPriority.High)
            : base(ViewContext.CleanOnMain)
        {
            Indeterminant = indeterminant;
            Priority      = priority;

            // This assignment raises StatusChanged, but no view model has subscribed yet at
            // construction time.
            Status = status;

            Type             = ScreenRequestType.Dialog;
            IsBackPrevented  = true;
            Animation        = AnimationType.None;
        }

        public bool AllowsCancellation => CancelCommand != null;

        public ICommand CancelCommand { get; set; }

        public bool Cancelled { get; set; }

        public string CancelText { get; set; }

        public bool HasStatus => !string.IsNullOrWhiteSpace(Status);

        public bool Indeterminant { get; set; }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                // The event fires on every assignment, even when the value is unchanged, and its
                // user state is always null.
                OnProgressChanged(new ProgressChangedEventArgs(_progress, null));
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaiseStatusChanged();
            }
        }

        public void Hide(bool isCancel)
        {
            Cancelled = isCancel;
            Hide();
        }

        protected internal override void OnHidden(IViewNavigation viewHost)
        {
            base.OnHidden(viewHost);

            // Closes the working message opened in OnShow so that it does not outlive the dialog.
            _workingMessage?.Hide();
        }

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e) => ProgressChanged?.Invoke(this, e);

        protected internal override void OnShow(IViewNavigation viewHost, ViewModelBase viewModel, bool isReshow)
        {
            base.OnShow(viewHost, viewModel, isReshow);

            // Loading the view model attaches its handlers to this message's events, so later
            // Status and Progress assignments reach the bound UI.
            ViewModel.OnLoad(this);

            // When the dialog is shown again, the earlier working message is closed and replaced,
            // so two are never left open.
            if (_workingMessage != null)
                _workingMessage.Hide();

            _workingMessage = WorkingMessage.Send(this);
        }

        protected virtual void RaiseStatusChanged() => StatusChanged?.Invoke(this, EventArgs.Empty);

        public static ProgressMessage Show(string status = null, bool indeterminant = true)
        {
            // The priority keeps its High default, and the cast on the next line selects the base
            // class's parameterless instance Show rather than this static overload.
            var message = new ProgressMessage(status, indeterminant);
            ((ScreenChangeMessage) message).Show();
            return message;
        }
    }
}
