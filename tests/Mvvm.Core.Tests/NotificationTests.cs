/*
 * Tests the notification layer: progress dialogs driven by a ProgressMessage, toast panels fed
 * through NotificationHub, and the user notification overlay with its queue. Each test checks
 * results through the presenter's recorded calls, the log lines, the host's visibility and view
 * stack, and the overlay held by the shared _app fixture. The toast panel tests call Cleanup in a
 * finally block, so it runs even when an assertion throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mvvm.Core.Notification;
using Mvvm.Core.ViewModel;
using Xunit;

namespace Mvvm.Core.Tests
{
    public partial class LibraryTests
    {
        [Fact]
        public void ProgressDialogFollowsItsMessageAndCancels()
        {
            // Show both creates the message and shows its dialog, and the message then exposes the
            // view model it is bound to.
            var message = ProgressMessage.Show("Loading");
            var viewModel = message.ViewModel;
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Showing records exactly one presenter call, a dialog for the progress view, whose
            // DataContext is the message's own view model.
            Assert.Equal(new[] {"ShowDialog:ProgressView"}, Presenter.Calls);
            Assert.Same(viewModel, ((IView) Presenter.LastView).DataContext);
            Assert.Equal("Loading", viewModel.Status);
            Assert.Contains("Debug Working: Loading", _app.Log.Lines);

            // Values set on the message are expected to reach the view model and raise
            // PropertyChanged under each property's name.
            message.Progress = 40;
            message.Status = "Saving";

            Assert.Equal(40, viewModel.Progress);
            Assert.Equal("Saving", viewModel.Status);
            Assert.Contains(nameof(viewModel.Progress), changed);
            Assert.Contains(nameof(viewModel.Status), changed);
            // While the message has no cancel command, the dialog's cancel command cannot run and
            // HasCancelCommand stays false.
            Assert.False(viewModel.CancelCommand.CanExecute(null));
            Assert.False(viewModel.HasCancelCommand);

            var cancelledFirst = false;
            // The lambda reads message.Cancelled when it runs, so cancelledFirst is true only if
            // the message was marked cancelled before the given command ran.
            message.CancelCommand = new StrongRelayCommand(() => cancelledFirst = message.Cancelled);
            viewModel.CancelCommand.Execute(null);

            Assert.True(cancelledFirst);
            // Cancelling also hides the dialog and logs the latest status, "Saving" rather than
            // "Loading".
            Assert.Equal("HideDialog:ProgressView", Presenter.Calls.Last());
            Assert.Contains("Debug Work done: Saving", _app.Log.Lines);

            // A cancel command given before the dialog shows may change before anything binds.
            var cancel = new StrongRelayCommand(() => { });
            var waiting = new ProgressMessage("Waiting") {CancelCommand = cancel};
            ((ScreenChangeMessage) waiting).Show();
            // The change is raised after Show, and the view model must still report that a cancel
            // command exists.
            cancel.RaiseCanExecuteChanged();

            Assert.True(waiting.ViewModel.HasCancelCommand);
            // Hide closes the second dialog this test opened.
            waiting.Hide();
        }

        [Fact]
        public void ToastPanelCountsToastsAndHidesThemAfterTheirTimeout()
        {
            var panel = new ToastPanelViewModel();
            try
            {
                // Only the warning gets a timeout of 300 ms; the error is expected to outlast it.
                var warning = new ToastNotification("Disk", "Disk almost full", NotificationSeverity.Warning)
                    {Timeout = TimeSpan.FromMilliseconds(300)};
                var error = new ToastNotification("Sync", "Sync failed", NotificationSeverity.Error);

                NotificationHub.Send(warning);
                NotificationHub.Send(error);

                // The newest toast comes first: the error was sent second but is listed first, and
                // the panel's Message is its text.
                Assert.Equal(new[] {error, warning}, panel.Toasts.Select(t => t.Notification));
                Assert.Equal("Sync failed", panel.Message);
                Assert.True(panel.IsOut);
                // Three counts, one zero and two ones, matching the one warning and one error sent
                // and nothing else.
                Assert.Equal(new[] {0, 1, 1}, panel.ToastCounts.Select(c => c.Count));
                Assert.Contains("Warn TOAST Warning: Disk - Disk almost full", _app.Log.Lines);

                // SpinUntil polls for up to five seconds until the warning's 300 ms timeout has
                // removed it, leaving the error as Current.
                Assert.True(SpinWait.SpinUntil(() => panel.Toasts.Count == 1, TimeSpan.FromSeconds(5)));
                Assert.Same(error, panel.Current.Notification);

                // Dismissing the last toast empties the panel and turns both ShowPanel and IsOut
                // off.
                panel.DismissCommand.Execute(null);

                Assert.Empty(panel.Toasts);
                Assert.False(panel.ShowPanel);
                Assert.False(panel.IsOut);
            }
            finally
            {
                panel.Cleanup();
            }
        }

        [Fact]
        public void ToastPanelKeepsTheNewestTwentyAndRemovesDismissedToasts()
        {
            // With AutoPopout off, the panel does not pop out and its Message stays null even
            // after toasts arrive.
            var panel = new ToastPanelViewModel {AutoPopout = false};
            try
            {
                // Twenty-one toasts, one past the cap: toasts[0] is dropped, twenty remain, and
                // toasts[20] becomes Current.
                var toasts = Enumerable.Range(0, 21)
                    .Select(i => new ToastNotification("Toast " + i, null, NotificationSeverity.Success)).ToList();
                toasts.ForEach(NotificationHub.Send);

                Assert.Equal(ToastPanelViewModel.MaxToastCount, panel.Toasts.Count);
                Assert.Same(toasts[20], panel.Current.Notification);
                Assert.DoesNotContain(panel.Toasts, t => t.Notification == toasts[0]);
                Assert.Null(panel.Message);
                Assert.False(panel.IsOut);

                // With RemoveOnDismiss on, dismissing marks the notification and removes it from
                // the panel: 20 becomes 19.
                toasts[5].Dismiss();

                Assert.True(toasts[5].IsDismissed);
                Assert.Equal(19, panel.Toasts.Count);

                // With RemoveOnDismiss off, a dismissed toast stays in the list, so the count
                // remains 19.
                panel.RemoveOnDismiss = false;
                toasts[6].Dismiss();

                Assert.Equal(19, panel.Toasts.Count);

                // Afterwards the panel is expected to report no toast notifications, even though
                // every toast here has Success severity.
                panel.ClearWarningsCommand.Execute(null);

                Assert.False(panel.HasToastNotifications);
            }
            finally
            {
                panel.Cleanup();
            }
        }

        [Fact]
        public void ShowNotificationInfoRunsTheToastCommandOrRaisesTheOverlay()
        {
            var panel = new ToastPanelViewModel {AutoPopout = false};
            try
            {
                var ran = false;
                // This toast carries a command, so ShowNotificationInfo runs that command and
                // leaves the overlay hidden.
                NotificationHub.Send(new ToastNotification("Update", "Update ready", NotificationSeverity.Success)
                    {Command = new StrongRelayCommand(() => ran = true)});
                panel.ShowNotificationInfoCommand.Execute(null);

                Assert.True(ran);
                Assert.False(Host.IsNotificationVisible);

                // This toast has no command, so ShowNotificationInfo raises the overlay instead,
                // taking the caption and message and giving this error High priority.
                NotificationHub.Send(new ToastNotification("Sync", "Sync failed", NotificationSeverity.Error));
                panel.ShowNotificationInfoCommand.Execute(null);

                Assert.True(Host.IsNotificationVisible);
                Assert.Equal("Sync", _app.Overlay.Current.Caption);
                Assert.Equal("Sync failed", _app.Overlay.Current.Message);
                Assert.Equal(NotificationPriority.High, _app.Overlay.Current.Priority);
            }
            finally
            {
                panel.Cleanup();
            }
        }

        [Fact]
        public void UserNotificationShowsTheOverlayUntilDismissed()
        {
            // Both counts are read first because the fixture is shared and may already hold views
            // or dispatches.
            var count = Host.ViewStackCount;
            var dispatched = _app.App.BeginInvokeCount;

            // Send is expected to dispatch through BeginInvoke, set a UserNotificationView as
            // notification content and push one entry onto the view stack.
            UserNotification.Send("Saved", "Order", NotificationSeverity.Success, NotificationPriority.Normal);

            var view = Assert.IsType<UserNotificationView>(Presenter.NotificationContent);
            var overlay = Assert.IsType<UserNotificationViewModel>(view.DataContext);
            Assert.True(_app.App.BeginInvokeCount > dispatched);
            Assert.True(Host.IsNotificationVisible);
            Assert.Equal(count + 1, Host.ViewStackCount);
            Assert.Equal("Saved", overlay.Current.Message);

            // Dismissing the only notification clears the content, hides the overlay and brings
            // the view stack back to its earlier count.
            overlay.DismissCommand.Execute(null);

            Assert.Null(Presenter.NotificationContent);
            Assert.False(overlay.IsVisible);
            Assert.Equal(count, Host.ViewStackCount);
        }

        [Fact]
        public void UserNotificationsWaitByPriorityThenArrival()
        {
            // Nothing is queued yet, so "first" shows at once; the handler is attached only after
            // it is visible.
            UserNotification.Send("first", null, NotificationSeverity.Success, NotificationPriority.Low);
            var overlay = _app.Overlay;
            var visibilityChanges = 0;
            EventHandler handler = (s, e) => visibilityChanges++;
            overlay.IsVisibleChanged += handler;

            UserNotification.Send("second", null, NotificationSeverity.Success, NotificationPriority.Normal);
            UserNotification.Send("third", null, NotificationSeverity.Success, NotificationPriority.Low);
            UserNotification.Send("fourth", null, NotificationSeverity.Error, NotificationPriority.High);
            UserNotification.Send("fifth", null, NotificationSeverity.Warning, NotificationPriority.Normal);

            var shown = new List<string>();
            while (overlay.IsVisible)
            {
                shown.Add(overlay.Current.Message);
                overlay.DismissCommand.Execute(null);
            }

            overlay.IsVisibleChanged -= handler;
            // "first" was already showing; after it come High "fourth", then the two Normal ones
            // by arrival, "second" before "fifth", and Low "third" last.
            Assert.Equal(new[] {"first", "fourth", "second", "fifth", "third"}, shown);
            // A single change, the final hide: the overlay stays visible while it moves from one
            // queued notification to the next.
            Assert.Equal(1, visibilityChanges);
        }
    }
}
