using System.Collections.Generic;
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

            Assert.Equal(invokes + 1, _app.App.InvokeCount);
            Assert.Equal(new[] {"ShowView:HomeView"}, Presenter.Calls);
            Assert.True(message.IsShowing);
            Assert.NotNull(message.ViewModel);
            Assert.IsType<HomeView>(message.View);
            Assert.Same(message.View, Presenter.LastView);
            Assert.Same(message.ViewModel, message.View.DataContext);
            Assert.Same(message, Host.CurrentScreen);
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
            Assert.Equal(new ScreenChangeMessage[] {high, normal, low}, Host.Stack);
            Assert.Equal(3, Host.ViewStackCount);
            Assert.False(low.IsShowing);
            Assert.Equal(new[] {"ShowView:HomeView", "ShowView:PageView"}, Presenter.Calls);

            high.Hide();

            Assert.Same(normal, Host.CurrentScreen);
            Assert.True(normal.IsReshow);
            Assert.Equal("ShowView:HomeView:reshow", Presenter.Calls[3]);

            normal.Hide();

            Assert.Same(low, Host.CurrentScreen);
            Assert.True(low.IsShowing);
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
            Assert.Equal(new ScreenChangeMessage[] {normal, low, screen}, Host.Stack);
            Assert.Equal(new[] {"ShowView:HomeView", "ShowDialog:DialogView"}, Presenter.Calls);
            Assert.True(normal.IsShowing);

            normal.Hide();

            Assert.Same(low, Host.CurrentScreen);
            Assert.Equal(new[] {"HideDialog:DialogView", "ShowDialog:PageView"}, Presenter.Calls.GetRange(2, 2));
            Assert.True(screen.IsShowing);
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
            Assert.Equal(1, titles);
            Assert.Equal("Order", Host.Title);
            Assert.True(Host.TryGetViewTitle(out _));
            Assert.Same(message.ViewModel.SelectOkCommand, Host.SelectOkCommand);

            Host.NotifyClosing();

            Assert.Equal(1, closing);
        }

        [Fact]
        public void AnUntitledScreenHasNoTitle()
        {
            Assert.False(Host.TryGetViewTitle(out _));

            new ScreenChangeMessage<HomeViewModel>(ViewContext.Application).Show();

            Assert.False(Host.TryGetViewTitle(out var title));
            Assert.Null(title);
        }
    }
}
