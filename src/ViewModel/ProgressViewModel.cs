/*
 * Adapts a ProgressMessage for binding. Each property reads through to the current message and
 * falls back to a default when none is loaded. The message's StatusChanged, ProgressChanged and
 * cancel-command CanExecuteChanged events become property and command change notifications. OnLoad
 * first detaches from the previous message through Cleanup, then swaps in the new one and
 * refreshes every bound property. Cancelling, by button or by back navigation, hides the message
 * as cancelled and then runs the message's own cancel command.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Core.ViewModel
{
    public class ProgressViewModel : ScreenViewModel<ProgressMessage>
    {
        private readonly ILog _logger;

        /// <summary>
        /// Created lazily by CancelCommand, and WhenCancellationExecutionChanges refreshes it only
        /// once it exists.
        /// </summary>
        private RelayCommand    _cancelCommand;
        private ProgressMessage _message;

        public ProgressViewModel(ILog logger)
        {
            _logger = logger;
        }

        /// <summary>
        ///     Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel, CanCancel));

        /// <summary>
        ///     Indicates the this progress dialog has a cancel button
        /// </summary>
        public bool HasCancelCommand => Message?.AllowsCancellation ?? false;

        /// <summary>
        ///     Indicates that there is status available.
        /// </summary>
        public bool HasStatus => Message?.HasStatus ?? false;

        /// <summary>
        ///     Gets/Sets if the progress is indeterminant or not. Indeterminent progress will not show a progress value
        ///     instead can indicate progress in other ways.
        /// </summary>
        public bool Indeterminant => Message?.Indeterminant ?? true;

        /// <summary>
        ///     Gets the current message being reported.
        /// </summary>
        public ProgressMessage Message
        {
            get { return _message; }
            private set { Set(ref _message, value); }
        }

        /// <summary>
        ///     Gets the current progress value.
        /// </summary>
        public int Progress => Message?.Progress ?? -1;

        /// <summary>
        ///     Gets the status text.
        /// </summary>
        public string Status => Message?.Status;

        private bool CanCancel()
        {
            // Returns false when no message is loaded or the message has no cancel command, and
            // otherwise mirrors the message command's own CanExecute.
            return Message != null && Message.AllowsCancellation && Message.CancelCommand.CanExecute(null);
        }

        private void Cancel()
        {
            _logger.InfoFormatted("Cancelling progress {0}", Message.Status);

            // Hiding first sets Cancelled to true, so the message's cancel command can read that
            // flag when it runs next.
            Message.Hide(true);

            Message.CancelCommand?.Execute(null);
        }

        /// <summary>
        /// Unlike the base default of false, back navigation is always allowed here, and
        /// OnNavigateBack decides whether it is handled or cancels.
        /// </summary>
        public override bool CanNavigateBack() => true;

        public override void Cleanup()
        {
            base.Cleanup();

            if (Message != null)
            {
                Message.StatusChanged   -= WhenStatusChanged;
                Message.ProgressChanged -= WhenProgressChanged;

                if (Message.CancelCommand != null)
                    Message.CancelCommand.CanExecuteChanged -= WhenCancellationExecutionChanges;
            }
        }

        public override void OnLoad(ProgressMessage message)
        {
            // Detaches handlers from any previously loaded message so that a reused view model
            // stops reacting to it.
            Cleanup();

            Message                 =  message;
            Message.StatusChanged   += WhenStatusChanged;
            Message.ProgressChanged += WhenProgressChanged;

            if (Message.CancelCommand != null)
                Message.CancelCommand.CanExecuteChanged += WhenCancellationExecutionChanges;

            // Every derived property depends on the message, so all of them are announced when it
            // is replaced.
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(Progress));
            RaisePropertyChanged(nameof(CancelCommand));
            RaisePropertyChanged(nameof(HasStatus));
            RaisePropertyChanged(nameof(HasCancelCommand));
            RaisePropertyChanged(nameof(Indeterminant));
        }

        public override void OnNavigateBack(BackNavigationArgs args)
        {
            base.OnNavigateBack(args);

            if (Message == null) return;

            // Back navigation is reported as handled when the message cannot be cancelled.
            // AllowsCancellation is checked first, so a null CancelCommand is never dereferenced.
            if (!Message.AllowsCancellation || !Message.CancelCommand.CanExecute(null))
                args.Handled = true;

            // When a cancel command exists, going back acts like pressing cancel through this view
            // model's command, which hides the message as cancelled.
            if (Message.CancelCommand != null)
                CancelCommand.Execute(null);
        }

        /// <summary>
        /// Relays the message command's CanExecuteChanged so that a bound cancel button
        /// re-evaluates CanCancel.
        /// </summary>
        private void WhenCancellationExecutionChanges(object sender, EventArgs e) =>
            _cancelCommand?.RaiseCanExecuteChanged();

        private void WhenProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Progress));
            // HasStatus and Indeterminant are refreshed as well, since they read from the same
            // message.
            RaisePropertyChanged(nameof(HasStatus));
            RaisePropertyChanged(nameof(Indeterminant));
        }

        private void WhenStatusChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(HasStatus));
        }
    }
}
