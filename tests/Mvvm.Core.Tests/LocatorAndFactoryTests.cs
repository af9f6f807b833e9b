/*
 * Checks the shared locator and factory: sharing per context, the create callback, the None and
 * Any contexts, cleaning a context, view lookup by registration and by name, and what disposing
 * the locator leaves behind. The dispose test spoils the fixture for any later test, hence its
 * ordering.
 */
using System;
using Xunit;

namespace Mvvm.Core.Tests
{
    public partial class LibraryTests
    {
        private ViewModelLocator Locator => _app.Locator;

        [Fact]
        public void LocatorSharesOrCreatesViewModelsPerContextAndCleansAContext()
        {
            var orders = new ViewContext("Orders");
            // Bind maps the interface to OrderViewModel, so asking for IOrderViewModel builds one.
            Locator.Bind<IOrderViewModel, OrderViewModel>();
            var created = 0;

            // The callback runs only when a view model is created and returns the context it is
            // stored under; here that stays Orders.
            var shared = Locator.GetFromKernel<IOrderViewModel>(orders, false, vm => { created++; return orders; });

            Assert.IsType<OrderViewModel>(shared);
            Assert.Equal(1, created);
            Assert.Same(shared, Locator.GetFromKernel<IOrderViewModel>(orders, false));
            // The default newInstance true builds a fresh view model even when one is shared.
            Assert.NotSame(shared, Locator.GetFromKernel<IOrderViewModel>(orders));
            Assert.Equal(orders, Locator.GetViewContext(shared));

            ViewContextChangedEventArgs changed = null;
            EventHandler<ViewContextChangedEventArgs> handler = (s, e) => changed = e;
            ViewContextHub.CurrentViewContextChanged += handler;
            ViewContextHub.ChangeViewContext(this, orders);
            // Two changes in a row: the handler keeps the second, whose previous context is
            // Orders.
            ViewContextHub.ChangeViewContext(this, ViewContext.Application);
            ViewContextHub.CurrentViewContextChanged -= handler;

            Assert.Equal(orders, changed.Previous);
            Assert.Equal(ViewContext.Application, changed.Current);

            // Cleaning Orders runs Cleanup once on its shared view model and forgets its context.
            ViewContextHub.CleanViewContext(this, orders);

            Assert.Equal(1, ((OrderViewModel) shared).CleanupCount);
            Assert.Null(Locator.GetViewContext(shared));
        }

        [Fact]
        public void LocatorContextRules()
        {
            // None builds a view model but stores it under no context.
            var none = Locator.GetFromKernel<OrderViewModel>(ViewContext.None);
            Assert.Null(Locator.GetViewContext(none));

            // Any without a callback has no context to store under and throws.
            Assert.Throws<InvalidOperationException>(() => Locator.GetFromKernel<OrderViewModel>(ViewContext.Any));

            var creates = 0;
            Func<OrderViewModel, ViewContext> onCreate = vm => { creates++; return ViewContext.CleanOnMain; };
            // The callback turns Any into CleanOnMain; the second call finds that view model
            // despite newInstance true, and the callback ran once.
            var stored = Locator.GetFromKernel(ViewContext.Any, true, onCreate);
            Assert.Equal(ViewContext.CleanOnMain, Locator.GetViewContext(stored));
            Assert.Same(stored, Locator.GetFromKernel(ViewContext.Any, true, onCreate));
            Assert.Equal(1, creates);

            // Hiding the last screen cleans CleanOnMain.
            var message = new ScreenChangeMessage<HomeViewModel>(ViewContext.Application);
            message.Show();
            message.Hide();

            Assert.Equal(1, stored.CleanupCount);
            Assert.Null(Locator.GetViewContext(stored));

            // Any finds a shared view model of a mapped type again.
            Locator.Bind<IOrderViewModel, OrderViewModel>();
            Func<IOrderViewModel, ViewContext> onMappedCreate = vm => ViewContext.CleanOnMain;
            // A type asked for through its Bind mapping is also found again under Any.
            var mapped = Locator.GetFromKernel(ViewContext.Any, false, onMappedCreate);
            Assert.Same(mapped, Locator.GetFromKernel(ViewContext.Any, false, onMappedCreate));
        }

        [Fact]
        public void FactoryFindsViewsByRegistrationOrConvention()
        {
            var factory = _app.Factory;
            factory.Register<ReportViewModel, PageView>();
            // Registering the same pair twice is allowed; another view for the same view model
            // throws.
            factory.Register<ReportViewModel, PageView>();

            Assert.Throws<InvalidOperationException>(() => factory.Register<ReportViewModel, HomeView>());
            Assert.Equal(typeof(PageView), factory.GetViewType(new ReportViewModel()));
            Assert.IsType<PageView>(factory.GetViewForViewModel<ReportViewModel>());
            Assert.Equal(typeof(HomeView), factory.GetViewType(new HomeViewModel()));
            // InvoiceView has no registration and is found by the name convention.
            Assert.Equal(typeof(InvoiceView), factory.GetViewType(new InvoiceViewModel()));
            Assert.IsType<HomeView>(factory.GetView(new HomeViewModel()));
            Assert.IsType<HomeView>(factory.GetView<HomeView>());

            // OrderViewModel's view comes back inside a ViewWrapper that passes DataContext on to
            // the inner OrderView.
            var wrapper = Assert.IsType<ViewWrapper>(factory.GetViewForViewModel<OrderViewModel>());
            var view = Assert.IsType<OrderView>(wrapper.View);
            wrapper.DataContext = "bound";
            Assert.Equal("bound", view.DataContext);
        }

        [Fact]
        public void FactoryLogsAViewModelWithoutAView()
        {
            // An interface and a view model with no matching view both give null and log an error.
            Assert.Null(_app.Factory.GetViewForViewModel<IOrderViewModel>());
            Assert.Null(_app.Factory.GetViewForViewModel<LedgerViewModel>());
            Assert.Contains(_app.Log.Lines, l => l.StartsWith("Error Failed to find view for"));
        }

        [Fact]
        public void LocatorDisposeCleansItsViewModelsAndLeavesTheHubs()
        {
            // A second locator on the same container throws while the fixture's one lives.
            Assert.Throws<InvalidOperationException>(() => new ViewModelLocator(_app.Container));
            var dialog = new ScreenChangeMessage<DialogViewModel>(ViewContext.Application) {Type = ScreenRequestType.Dialog};
            dialog.Show();
            Assert.Equal(new[] {"ShowDialog:DialogView"}, Presenter.Calls);
            dialog.Hide();
            Presenter.Calls.Clear();

            var cached = Locator.GetFromKernel<OrderViewModel>(ViewContext.Application);
            var disposed = _app.Container.DisposeCount;

            Locator.Dispose();
            // Shown after disposal to check that nothing reaches the presenter.
            new ScreenChangeMessage<PageViewModel>(ViewContext.Application).Show();

            Assert.Equal(1, cached.CleanupCount);
            Assert.True(_app.Container.DisposeCount > disposed);
            Assert.Empty(Presenter.Calls);
        }
    }
}
