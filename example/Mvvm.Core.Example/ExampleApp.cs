/*
 * Implements the host pieces the library needs for a console run: an application whose UI calls
 * run at once on the calling thread, a container that resolves through SimpleIoc.Default, a log
 * that prints to the console, and a presenter that prints each show and hide instead of drawing.
 * Program builds one of each and sets the application as System.Mvvm.Current before any screen is
 * shown.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;

namespace Mvvm.Core.Example
{
    /// <summary>
    /// A console has no UI thread of its own, so UI work runs on the calling thread.
    /// </summary>
    internal class ExampleApplication : IApplication
    {
        public ExampleApplication(IAppServiceContainer ioc)
        {
            Ioc = ioc;
        }

        public bool IsAdmin => false;

        public IAppServiceContainer Ioc { get; }

        /// <summary>
        /// Both invoke methods run the action before returning, so work the library queues for the
        /// UI thread has already happened when the queuing call comes back.
        /// </summary>
        public void BeginInvokeOnUI(Action action) => action();

        public void InvokeOnUI(Action action) => action();
    }

    /// <summary>
    /// Gives a new view model on each Get; the locator decides which ones are shared.
    /// </summary>
    internal class ExampleContainer : IAppServiceContainer
    {
        public T Get<T>() => SimpleIoc.Default.GetInstanceWithoutCaching<T>();

        public object Get(Type type) => SimpleIoc.Default.GetInstanceWithoutCaching(type);

        /// <summary>
        /// Reset drops every SimpleIoc.Default registration, so once the container is disposed no
        /// view model or service resolves through it.
        /// </summary>
        public void Dispose() => SimpleIoc.Default.Reset();
    }

    internal class ConsoleLog : ILog
    {
        public void Debug(string message) => Console.WriteLine("  [debug] " + message);

        public void Info(string message) => Console.WriteLine("  [info] " + message);

        public void Warn(string message) => Console.WriteLine("  [warn] " + message);

        public void Error(string message, Exception exception = null) => Console.WriteLine("  [error] " + message);
    }

    /// <summary>
    /// Prints what a window would do with each view it is handed.
    /// </summary>
    internal class ConsolePresenter : IViewPresenter
    {
        private object _notificationContent;

        public object NotificationContent
        {
            get => _notificationContent;
            set
            {
                _notificationContent = value;
                // A null value prints "cleared" instead of a type name.
                Console.WriteLine("Presenter: notification content " + (value?.GetType().Name ?? "cleared"));
            }
        }

        public IEnumerable<string> ViewAssemblies { get; } = new[] {typeof(ConsolePresenter).Assembly.GetName().Name};

        /// <summary>
        /// Hide calls get no view argument, so the printed name comes from the view held by the
        /// request's message.
        /// </summary>
        public void HideDialog(ScreenRequest request) => Print("hide dialog", request.Message.View, request);

        public void HideView(ScreenRequest request) => Print("hide screen", request.Message.View, request);

        public void ShowDialog(object view, ScreenRequest request) => Print("show dialog", view, request);

        public void ShowView(object view, ScreenRequest request) => Print("show screen", view, request);

        private static void Print(string call, object view, ScreenRequest request)
        {
            Console.WriteLine("Presenter: {0} {1} for {2}{3}", call, view.GetType().Name, request.ViewModel.GetType().Name,
                              request.IsReshow ? " (reshow)" : "");
        }
    }
}
