/*
 * Tests the wizard view model, the relay commands and the application holder. The wizard test
 * drives one shown OrderWizardViewModel through two OrderSteps and checks each command against the
 * steps' overrides and the presenter's calls. The other tests check that commands keep their
 * actions, that LazyCommand is made once, and that property changes go through the application's
 * BeginInvoke.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Xunit;

namespace Mvvm.Core.Tests
{
    public partial class LibraryTests
    {
        [Fact]
        public void WizardFollowsItsStepsAndHidesOnOkOrClose()
        {
            // With ViewContext.None, showing records ShowView rather than ShowDialog.
            var message = new ScreenChangeMessage<OrderWizardViewModel>(ViewContext.None);
            message.Show();
            var wizard = message.ViewModel;
            var first = new OrderStep {CanNext = true};
            var second = new OrderStep {CanBack = true};

            // Setting CurrentStep builds the step's view through its CreateView and binds the step
            // as that view's DataContext.
            wizard.CurrentStep = first;

            Assert.Equal(new[] {"ShowView:OrderWizardView"}, Presenter.Calls);
            var firstView = Assert.IsType<StepView>(wizard.CurrentStepContent);
            Assert.Same(first, firstView.DataContext);
            // The Back and Next commands follow the current step's CanGoBack and CanGoNext, here
            // false and true.
            Assert.False(wizard.BackCommand.CanExecute(null));
            wizard.NextCommand.Execute(null);
            Assert.Equal(1, first.Nexts);

            wizard.CurrentStep = second;

            Assert.False(wizard.NextCommand.CanExecute(null));
            wizard.BackCommand.Execute(null);
            Assert.Equal(1, second.Backs);

            // Close hides the view, the second presenter call.
            wizard.CloseCommand.Execute(null);

            Assert.Equal("HideView:OrderWizardView", Presenter.Calls[1]);

            // Showing again is call 2; OK then runs SelectOk on the current step and hides the
            // view as call 3.
            message.Show();
            wizard.OkCommand.Execute(null);

            Assert.Equal(1, second.Oks);
            Assert.Equal("HideView:OrderWizardView", Presenter.Calls[3]);

            // Cleanup reaches both steps once, including the first one, which is no longer
            // current.
            wizard.Cleanup();

            Assert.Equal(1, first.Cleanups);
            Assert.Equal(1, second.Cleanups);
        }

        [Fact]
        public void CommandsKeepTheirActionsAndLazyCommandIsMadeOnce()
        {
            var runs = 0;
            var strong = new StrongRelayCommand(() => runs++);
            // The collection runs before Execute; the count of one shows the command still holds
            // its lambda.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            strong.Execute(null);

            ICommand storage = null;
            var owner = new DispatchedViewModel();
            // The first call stores the command in storage; the second returns that same instance
            // and ignores its new action, so runs stays 1.
            var lazy = owner.LazyCommand(owner.Touch, ref storage);
            lazy.Execute(null);

            Assert.Equal(1, runs);
            Assert.Same(lazy, owner.LazyCommand(() => runs++, ref storage));
            Assert.Equal(1, owner.Touches);
        }

        [Fact]
        public void ApplicationIsSetOnceAndDispatchesPropertyChanges()
        {
            var app = _app.App;
            var other = new TestApplication {IsAdmin = true};

            // Current can be set only once; a second assignment throws and leaves the first in
            // place.
            Assert.Throws<InvalidOperationException>(() => System.Mvvm.Current = other);
            Assert.Same(app, System.Mvvm.Current);

            System.Mvvm.ForceApplicationUpdate(other);
            var isAdmin = new System.Mvvm(other).IsAdmin;
            // Putting the fixture's application back keeps the tests that follow on the same
            // instance.
            System.Mvvm.ForceApplicationUpdate(app);

            Assert.True(isAdmin);
            Assert.False(new System.Mvvm(app).IsAdmin);

            var viewModel = new DispatchedViewModel();
            string changed = null;
            viewModel.PropertyChanged += (s, e) => changed = e.PropertyName;
            var dispatched = app.BeginInvokeCount;

            viewModel.Touch();

            // One property change costs exactly one BeginInvoke call.
            Assert.Equal(dispatched + 1, app.BeginInvokeCount);
            Assert.Equal(nameof(DispatchedViewModel.Touches), changed);
        }

        private class DispatchedViewModel : UIDispatcherViewModelBase
        {
            public int Touches { get; private set; }

            public void Touch()
            {
                Touches++;
                RaisePropertyChanged(nameof(Touches));
            }
        }
    }
}
