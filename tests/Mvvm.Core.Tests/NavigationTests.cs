/*
 * Drives screens and dialogs through the shared host and checks the presenter's recorded calls. A
 * screen holds the slot while the rest wait in Host.Stack by priority, a newer equal one taking
 * the slot; dialogs sit over the screen and queue the same way. Hiding the visible one reshows the
 * next. Back and NavigateHome hide screens unless a view model, a prevention flag or the
 * notification overlay stops them, and the host follows the visible screen's title, OK command and
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mvvm.Core.Notification;
using Xunit;

namespace Mvvm.Core.Tests
{
    public partial class LibraryTests
    {
        [Fact]
        public void ShowScreenPresentsTheConventionViewBoundToANewViewModel()
        {
            var message = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application);
            var invokes = _app.App.InvokeCount;

            message.Show();

            // Show goes through InvokeOnUI exactly once.
            Assert.Equal(invokes + 1, _app.App.InvokeCount);
            Assert.Equal(new[] {"ShowView:HomeView"}, Presenter.Calls);
            Assert.True(message.IsShowing);
            Assert.Same(message, message.ViewModel.Loaded);
            Assert.IsType<HomeView>(message.View);
            // The presenter got the very view the message holds, bound to the message's view
            // model.
            Assert.Same(message.View, Presenter.LastView);
            Assert.Same(message.ViewModel, message.View.DataContext);
            Assert.Same(message, Host.CurrentScreen);

            var given = new PageViewModel();
            // A given view model is used as is instead of being built by the locator.
            var page = ScreenChangeMessage.Show(ViewContext.Application, given);

            Assert.Same(given, page.ViewModel);
            Assert.Same(given, page.View.DataContext);
        }

        [Fact]
        public void HideEndsTheScreenAndShowsTheQueuedOneAgain()
        {
            var home = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application);
            var page = new ScreenChangeMessage<PageViewModel>(ViewContext.Application);
            var showing = new List<bool>();
            var hidden = 0;
            page.IsShowingChanged += (s, e) => showing.Add(page.IsShowing);
            page.Hidden += (s, e) => hidden++;
            home.Show();
            page.Show();

            page.Hide();

            Assert.False(page.IsShowing);
            // IsShowingChanged fires once on Show and once on Hide.
            Assert.Equal(new[] {true, false}, showing);
            Assert.Equal(1, hidden);
            Assert.Same(home, Host.CurrentScreen);
            Assert.True(home.IsReshow);
            // GetRange(2, 2) skips the two ShowView calls made by the shows.
            Assert.Equal(new[] {"HideView:PageView", "ShowView:HomeView:reshow"}, Presenter.Calls.GetRange(2, 2));
        }

        [Fact]
        public void PriorityDecidesWhichScreenHoldsTheSlot()
        {
            var normal = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application) {Priority = NotificationPriority.Normal};
            var high = new ScreenChangeMessage<PageViewModel>(ViewContext.Application) {Priority = NotificationPriority.High};
            var low = new ScreenChangeMessage<DialogViewModel>(ViewContext.Application) {Priority = NotificationPriority.Low};

            normal.Show();
            high.Show();
            low.Show();

            Assert.Same(high, Host.CurrentScreen);
            // Stack order is High, Normal, Low whatever the order of Show; Low is queued, not
            // shown.
            Assert.Equal(new ScreenChangeMessage[] {high, normal, low}, Host.Stack);
            Assert.Equal(3, Host.ViewStackCount);
            Assert.False(low.IsShowing);
            // High replaces Normal on screen with no HideView for Normal, so only two calls are
            // recorded.
            Assert.Equal(new[] {"ShowView:HomeView", "ShowView:PageView"}, Presenter.Calls);

            high.Hide();

            Assert.Same(normal, Host.CurrentScreen);
            Assert.True(normal.IsReshow);
            // Normal, shown before, comes back marked as a reshow.
            Assert.Equal("ShowView:HomeView:reshow", Presenter.Calls[3]);

            normal.Hide();

            Assert.Same(low, Host.CurrentScreen);
            Assert.True(low.IsShowing);
            // Low was never showing before, so it now shows for the first time and is the only
            // screen left.
            Assert.Equal(1, Host.ViewStackCount);
        }

        [Fact]
        public void EqualPriorityTakesTheSlotAndPushesTheCurrentScreenToTheFront()
        {
            var first = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application) {Priority = NotificationPriority.Normal};
            var second = new ScreenChangeMessage<DialogViewModel>(ViewContext.Application) {Priority = NotificationPriority.Normal};
            var third = new ScreenChangeMessage<PageViewModel>(ViewContext.Application) {Priority = NotificationPriority.Normal};

            first.Show();
            second.Show();
            third.Show();

            // Each equal-priority Show takes the slot and the screen it replaces goes to the front
            // of the waiting ones, so the newest is first.
            Assert.Equal(new ScreenChangeMessage[] {third, second, first}, Host.Stack);
        }

        [Fact]
        public void DialogsQueueByPriorityOverTheScreen()
        {
            var screen = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application);
            var normal = new ScreenChangeMessage<DialogViewModel>(ViewContext.Application)
                {Type = ScreenRequestType.Dialog, Priority = NotificationPriority.Normal};
            var low = new ScreenChangeMessage<PageViewModel>(ViewContext.Application)
                {Type = ScreenRequestType.Dialog, Priority = NotificationPriority.Low};

            screen.Show();
            normal.Show();
            low.Show();

            Assert.Same(normal, Host.CurrentScreen);
            // The screen stays last in the stack, below both dialogs, and no HideView call is made
            // for it.
            Assert.Equal(new ScreenChangeMessage[] {normal, low, screen}, Host.Stack);
            Assert.Equal(new[] {"ShowView:HomeView", "ShowDialog:DialogView"}, Presenter.Calls);
            Assert.True(normal.IsShowing);
            Assert.True(Host.HasDialog);

            normal.Hide();

            Assert.Same(low, Host.CurrentScreen);
            // Hiding a dialog with another queued swaps dialogs without touching the screen.
            Assert.Equal(new[] {"HideDialog:DialogView", "ShowDialog:PageView"}, Presenter.Calls.GetRange(2, 2));
            Assert.False(normal.IsShowing);
            Assert.True(low.IsShowing);

            low.Hide();

            Assert.False(Host.HasDialog);
            Assert.Same(screen, Host.CurrentScreen);
            // With no dialog left, the screen is current and showing again.
            Assert.True(screen.IsShowing);
        }

        [Fact]
        public void BackHidesTheVisibleScreenUnlessItsViewModelHandlesIt()
        {
            var home = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application);
            var page = new ScreenChangeMessage<PageViewModel>(ViewContext.Application);
            var dialog = new ScreenChangeMessage<DialogViewModel>(ViewContext.Application) {Type = ScreenRequestType.Dialog};
            home.Show();
            page.Show();
            dialog.Show();

            // The back command hides the dialog first, leaving the page visible.
            Host.NavigateBackCommand.Execute(null);

            Assert.False(dialog.IsShowing);
            Assert.Same(page, Host.CurrentScreen);

            page.ViewModel.HandlesBack = true;
            // A view model that handles back takes the request, so the page stays.
            BackNavigationArgs.RequestNavigateBack();

            Assert.Equal(1, page.ViewModel.BackRequests);
            Assert.True(page.IsShowing);

            page.ViewModel.HandlesBack = false;
            BackNavigationArgs.RequestNavigateBack();

            // Without handling, back hides the page and home becomes current.
            Assert.False(page.IsShowing);
            Assert.Same(home, Host.CurrentScreen);
        }

        [Fact]
        public void BackCommandFollowsPreventionTheOverlayAndInvalidation()
        {
            var page = new ScreenChangeMessage<PageViewModel>(ViewContext.Application) {IsBackPrevented = true};
            var back = Host.NavigateBackCommand;
            var changes = 0;
            EventHandler handler = (s, e) => changes++;
            page.Show();

            // IsBackPrevented disables the command; clearing it enables it again.
            Assert.False(back.CanExecute(null));
            page.IsBackPrevented = false;
            Assert.True(back.CanExecute(null));

            back.CanExecuteChanged += handler;
            page.ViewModel.RaiseBackChanged();
            back.CanExecuteChanged -= handler;
            // RaiseBackChanged on the view model raises the command's CanExecuteChanged once.
            Assert.Equal(1, changes);

            UserNotification.Send("Saved", null, NotificationSeverity.Success, NotificationPriority.Normal);
            // A visible user notification disables back, and a back request then leaves the page
            // shown.
            Assert.False(back.CanExecute(null));
            BackNavigationArgs.RequestNavigateBack();
            Assert.True(page.IsShowing);

            page.IsBackRequired = true;
            // IsBackRequired enables back even with the notification overlay up.
            Assert.True(back.CanExecute(null));
        }

        [Fact]
        public void NavigateHomeHidesEveryScreenAboveTheFirst()
        {
            var home = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application);
            var pages = Enumerable.Range(0, 3).Select(i => new ScreenChangeMessage<PageViewModel>(ViewContext.Application)).ToList();
            var hidden = 0;
            home.Show();
            foreach (var page in pages)
            {
                page.Hidden += (s, e) => hidden++;
                page.Show();
            }

            Presenter.Calls.Clear();

            Assert.True(Host.NavigateHome());

            // Only the visible page is hidden through the presenter and the two below it get no
            // call, yet all three raise Hidden.
            Assert.Equal(new[] {"HideView:PageView", "ShowView:HomeView:reshow"}, Presenter.Calls);
            Assert.Same(home, Host.CurrentScreen);
            Assert.True(home.IsShowing);
            Assert.Equal(3, hidden);
            Assert.All(pages, p => Assert.False(p.IsShowing));
            Assert.Equal(1, Host.ViewStackCount);

            var dialog = new ScreenChangeMessage<DialogViewModel>(ViewContext.Application) {Type = ScreenRequestType.Dialog};
            dialog.Show();

            Assert.True(Host.NavigateHome());

            // A dialog over home is hidden as well.
            Assert.False(Host.HasDialog);
            Assert.False(dialog.IsShowing);
            Assert.Same(home, Host.CurrentScreen);

            // The notification overlay is no screen for NavigateHome to hide.
            UserNotification.Send("Saved", null, NotificationSeverity.Success, NotificationPriority.Normal);

            Assert.True(Host.NavigateHome());

            // Home stays showing, and the overlay is then dismissed.
            Assert.True(home.IsShowing);
            _app.Overlay.DismissCommand.Execute(null);

            pages[0].Show();
            // With HomeIsOnStack false, NavigateHome hides the first screen too and the stack
            // empties; Reset turns it back on.
            Host.HomeIsOnStack = false;

            Assert.True(Host.NavigateHome());

            Assert.Equal(0, Host.ViewStackCount);
            Assert.False(home.IsShowing);
        }

        [Fact]
        public void TitleOkAndClosingFollowTheVisibleScreen()
        {
            var changes = 0;
            var titles = 0;
            var closing = 0;
            Host.ScreenChanged += (s, e) => changes++;
            Host.InvalidateTitle += (s, e) => titles++;
            Host.Closing += (s, e) => closing++;

            var message = new ScreenChangeMessage<PageViewModel>(ViewContext.Application);
            message.Show();
            message.ViewModel.Title = "Order";

            Assert.Equal(1, changes);
            // Setting the title raised InvalidateTitle once, and the one Show raised ScreenChanged
            // once.
            Assert.Equal(1, titles);
            Assert.Equal("Order", Host.Title);
            Assert.True(Host.TryGetViewTitle(out _));
            // The host's OK command is the visible view model's own.
            Assert.Same(message.ViewModel.SelectOkCommand, Host.SelectOkCommand);

            Host.NotifyClosing();

            // NotifyClosing raises Closing once.
            Assert.Equal(1, closing);
        }

        [Fact]
        public void AnUntitledScreenHasNoTitle()
        {
            // With no screen shown there is no title.
            Assert.False(Host.TryGetViewTitle(out _));

            new ScreenChangeMessage<HomeViewModel>(ViewContext.Application).Show();

            Assert.False(Host.TryGetViewTitle(out var title));
            // HomeViewModel here gives no title, so TryGetViewTitle fails and sets the title to
            // null.
            Assert.Null(title);
        }
    }
}
