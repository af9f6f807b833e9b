/*
 * Runs the example end to end: it sets the application, registers the log, the navigation host and
 * each view model with SimpleIoc, builds the locator and the host, then shows screens, a dialog,
 * progress, a toast and a user notification while printing what the presenter is asked to do. The
 * order matters: Mvvm.Current first, registrations before the locator, and the host before the
 * first Show.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using Mvvm.Core.Notification;
using Mvvm.Core.ViewModel;

namespace Mvvm.Core.Example
{
    /// <summary>
    /// Plays the app's part: wires the library once, then runs through its screens.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var container = new ExampleContainer();
            var log = new ConsoleLog();
            var presenter = new ConsolePresenter();
            System.Mvvm.Current = new ExampleApplication(container);

            ViewHost host = null;
            SimpleIoc.Default.Register<ILog>(() => log);
            // The lambda reads the host variable when resolved, not when registered, so it hands
            // out the ViewHost built below even though host is still null here.
            SimpleIoc.Default.Register<IViewNavigation>(() => host);
            SimpleIoc.Default.Register<HomeViewModel>();
            SimpleIoc.Default.Register<OrderViewModel>();
            SimpleIoc.Default.Register<ConfirmViewModel>();
            SimpleIoc.Default.Register<ProgressViewModel>();
            SimpleIoc.Default.Register<UserNotificationViewModel>();

            // Built once, after the registrations; the tests expect a second locator on the same
            // container to throw while this one lives.
            var locator = new ViewModelLocator(container);
            host = new ViewHost(new ViewFactory(presenter, log), presenter, locator, log);

            Console.WriteLine("== Home");
            new ScreenChangeMessage<HomeViewModel>(ViewContext.Application).Show();

            Console.WriteLine("== Order");
            new ScreenChangeMessage<OrderViewModel>(ViewContext.Application).Show();
            Console.WriteLine("Title: " + host.Title);

            Console.WriteLine("== Dialog, then back");
            new ScreenChangeMessage<ConfirmViewModel>(ViewContext.Application) {Type = ScreenRequestType.Dialog}.Show();
            host.NavigateBackCommand.Execute(null);

            Console.WriteLine("== Progress");
            var progress = ProgressMessage.Show("Loading");
            progress.Progress = 50;
            progress.Status = "Saving";
            Console.WriteLine("Progress: {0}% {1}", progress.ViewModel.Progress, progress.ViewModel.Status);
            progress.Hide();

            Console.WriteLine("== Toast");
            // NotificationHub only reaches handlers attached when Send runs, so the panel is
            // created before the toast is sent.
            var toasts = new ToastPanelViewModel();
            NotificationHub.Send(new ToastNotification("Saved", "Order 42 was saved", NotificationSeverity.Success));
            Console.WriteLine("Toasts: {0}, newest: {1}", toasts.Toasts.Count, toasts.Current.Caption);
            toasts.ShowNotificationInfoCommand.Execute(null);
            // The presenter's notification content is the overlay view, whose DataContext is the
            // UserNotificationViewModel holding the user notification.
            var overlay = (UserNotificationViewModel) ((IView) presenter.NotificationContent).DataContext;
            Console.WriteLine("User notification: " + overlay.Current.Message);
            overlay.DismissCommand.Execute(null);
            toasts.Cleanup();

            Console.WriteLine("== Home again");
            Console.WriteLine("NavigateHome: {0}, current: {1}, screens: {2}", host.NavigateHome(),
                              host.CurrentScreen.GetViewModelType().Name, host.ViewStackCount);

            locator.Dispose();
            return 0;
        }
    }
}
