/*
 * Defines the screens the example walks through: three view models, each loaded by a
 * ScreenChangeMessage of its own type and doing nothing in OnLoad, and five views that only carry
 * a DataContext. No view is registered by hand; the factory pairs each view model with its view by
 * name.
 */
using Mvvm.Core.ViewModel;

namespace Mvvm.Core.Example
{
    // The view models are internal, so the name convention's scan of this assembly finds only the
    // views: HomeViewModel -> HomeView.
    internal class HomeViewModel : ScreenViewModel<ScreenChangeMessage<HomeViewModel>>
    {
        public override void OnLoad(ScreenChangeMessage<HomeViewModel> message)
        {
        }
    }

    internal class OrderViewModel : ScreenViewModel<ScreenChangeMessage<OrderViewModel>>, ITitledScreenViewModel
    {
        /// <summary>
        /// Implementing ITitledScreenViewModel is what lets the host report this title; Program
        /// prints it after showing the order screen.
        /// </summary>
        public string Title => "Order 42";

        public override void OnLoad(ScreenChangeMessage<OrderViewModel> message)
        {
        }
    }

    internal class ConfirmViewModel : ScreenViewModel<ScreenChangeMessage<ConfirmViewModel>>
    {
        public override void OnLoad(ScreenChangeMessage<ConfirmViewModel> message)
        {
        }
    }

    public class HomeView : IView
    {
        public object DataContext { get; set; }
    }

    public class OrderView : IView
    {
        public object DataContext { get; set; }
    }

    public class ConfirmView : IView
    {
        public object DataContext { get; set; }
    }

    public class ProgressView : IView
    {
        public object DataContext { get; set; }
    }

    public class UserNotificationView : IView
    {
        public object DataContext { get; set; }
    }
}
