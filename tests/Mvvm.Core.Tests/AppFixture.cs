/*
 * Wires one app shared by every LibraryTests test: the fixture sets System.Mvvm.Current, registers
 * services and view models with SimpleIoc, then builds locator, factory and host. The test classes
 * count UI invokes and container disposals and record presenter calls and log lines for
 * assertions. Parallel runs are off because the hubs, Mvvm.Current and SimpleIoc.Default are
 * global, and DisposeLastOrderer runs the locator-disposing test last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using Mvvm.Core.Notification;
using Mvvm.Core.ViewModel;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mvvm.Core.Tests
{
    /// <summary>
    /// Wires the library as an app does: one application, one locator, one factory and one host
    /// for the whole run.
    /// </summary>
    public sealed class AppFixture
    {
        public AppFixture()
        {
            // Ioc is set before the app becomes System.Mvvm.Current, so nothing reading the
            // current app finds it without a container.
            App.Ioc = Container;
            System.Mvvm.Current = App;
            SimpleIoc.Default.Register<ILog>(() => Log);
            // The lambda reads Host when resolved; it is still null here and set by the
            // constructor's last line.
            SimpleIoc.Default.Register<IViewNavigation>(() => Host);
            SimpleIoc.Default.Register<HomeViewModel>();
            SimpleIoc.Default.Register<PageViewModel>();
            SimpleIoc.Default.Register<DialogViewModel>();
            SimpleIoc.Default.Register<OrderViewModel>();
            SimpleIoc.Default.Register<OrderWizardViewModel>();
            SimpleIoc.Default.Register<ProgressViewModel>();
            SimpleIoc.Default.Register<UserNotificationViewModel>();

            Locator = new ViewModelLocator(Container);
            Factory = new ViewFactory(Presenter, Log);
            // The host needs the factory, presenter and locator, so it is built last.
            Host = new ViewHost(Factory, Presenter, Locator, Log);
        }

        public TestApplication App { get; } = new TestApplication();
        public TestContainer Container { get; } = new TestContainer();
        public ViewFactory Factory { get; }
        public ViewHost Host { get; }
        public ViewModelLocator Locator { get; }
        public TestLog Log { get; } = new TestLog();
        public TestPresenter Presenter { get; } = new TestPresenter();

        /// <summary>
        /// Null when the presenter has no notification content, since ?. stops before DataContext.
        /// </summary>
        public UserNotificationViewModel Overlay => (UserNotificationViewModel) ((IView) Presenter.NotificationContent)?.DataContext;

        /// <summary>
        /// Hides whatever an earlier test left shown and forgets what the presenter saw.
        /// </summary>
        public void Reset()
        {
            // Restored because a navigation test turns it off and later tests expect the first
            // screen to stay when navigating home.
            Host.HomeIsOnStack = true;
            // One dismiss may bring up a queued notification, so dismissing repeats until none is
            // visible.
            while (Host.IsNotificationVisible)
            {
                Overlay.DismissCommand.Execute(null);
            }

            // Hiding the current screen can show one queued under it, so hides repeat until the
            // host has none.
            while (Host.CurrentScreen != null)
            {
                Host.HideView(new ScreenRequest(Host.CurrentScreen));
            }

            // Cleared after the hides so their presenter calls and log lines do not leak into the
            // next test.
            Presenter.Calls.Clear();
            Log.Lines.Clear();
        }
    }

    public sealed class TestApplication : IApplication
    {
        public int BeginInvokeCount { get; private set; }
        public int InvokeCount { get; private set; }
        public bool IsAdmin { get; set; }
        public IAppServiceContainer Ioc { get; set; }

        public void BeginInvokeOnUI(Action action)
        {
            BeginInvokeCount++;
            action();
        }

        public void InvokeOnUI(Action action)
        {
            InvokeCount++;
            action();
        }
    }

    public sealed class TestContainer : IAppServiceContainer
    {
        public int DisposeCount { get; private set; }

        public T Get<T>() => SimpleIoc.Default.GetInstanceWithoutCaching<T>();

        public object Get(Type type) => SimpleIoc.Default.GetInstanceWithoutCaching(type);

        /// <summary>
        /// Dispose only counts, so SimpleIoc registrations survive the test that disposes the
        /// locator.
        /// </summary>
        public void Dispose() => DisposeCount++;
    }

    public sealed class TestLog : ILog
    {
        public List<string> Lines { get; } = new List<string>();

        public void Debug(string message) => Add("Debug " + message);
        public void Info(string message) => Add("Info " + message);
        public void Warn(string message) => Add("Warn " + message);
        public void Error(string message, Exception exception = null) => Add("Error " + message);

        /// <summary>
        /// The lock lets lines arrive from any thread.
        /// </summary>
        private void Add(string line)
        {
            lock (Lines)
            {
                Lines.Add(line);
            }
        }
    }

    /// <summary>
    /// Records each call as "Call:ViewName" (a reshown screen as "Call:ViewName:reshow").
    /// </summary>
    public sealed class TestPresenter : IViewPresenter
    {
        public List<string> Calls { get; } = new List<string>();
        public object LastView { get; private set; }
        public object NotificationContent { get; set; }
        public IEnumerable<string> ViewAssemblies { get; } = new[] {typeof(TestPresenter).Assembly.GetName().Name};

        public void HideDialog(ScreenRequest request) => Calls.Add("HideDialog:" + request.Message.View.GetType().Name);
        public void HideView(ScreenRequest request) => Calls.Add("HideView:" + request.Message.View.GetType().Name);
        public void ShowDialog(object view, ScreenRequest request) => Record("ShowDialog", view, request);
        public void ShowView(object view, ScreenRequest request) => Record("ShowView", view, request);

        private void Record(string call, object view, ScreenRequest request)
        {
            // Kept so a test can check that the object handed to the presenter is the message's
            // view.
            LastView = view;
            Calls.Add(call + ":" + view.GetType().Name + (request.IsReshow ? ":reshow" : ""));
        }
    }

    /// <summary>
    /// Runs the test that disposes the shared locator after every other test.
    /// </summary>
    public sealed class DisposeLastOrderer : ITestCaseOrderer
    {
        /// <summary>
        /// OrderBy on a bool puts false first and keeps the rest in their order, so only the
        /// dispose test moves, to the end.
        /// </summary>
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(LibraryTests.LocatorDisposeCleansItsViewModelsAndLeavesTheHubs));
    }

    [TestCaseOrderer("Mvvm.Core.Tests.DisposeLastOrderer", "Mvvm.Core.Tests")]
    public partial class LibraryTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _app;

        public LibraryTests(AppFixture app)
        {
            _app = app;
            // xUnit builds a new class instance per test, so every test starts from Reset's clean
            // state.
            app.Reset();
        }

        private ViewHost Host => _app.Host;
        private TestPresenter Presenter => _app.Presenter;
    }
}
