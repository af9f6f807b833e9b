using GalaSoft.MvvmLight;
using Mvvm.Core.ViewModel;

namespace Mvvm.Core.Tests
{
    // View models stay internal, so the name convention's scan of this assembly meets only the
    // views and the two public view models below.
    internal class HomeViewModel : ScreenViewModel<ScreenChangeMessage<HomeViewModel>>
    {
        public ScreenChangeMessage<HomeViewModel> Loaded { get; private set; }

        public override void OnLoad(ScreenChangeMessage<HomeViewModel> message) => Loaded = message;
    }

    internal class DialogViewModel : ScreenViewModel<ScreenChangeMessage<DialogViewModel>>
    {
        public override void OnLoad(ScreenChangeMessage<DialogViewModel> message)
        {
        }
    }

    internal class PageViewModel : ScreenViewModel<ScreenChangeMessage<PageViewModel>>, ITitledScreenViewModel
    {
        private string _title = "Page";

        public int BackRequests { get; private set; }

        public bool HandlesBack { get; set; }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public override bool CanNavigateBack() => HandlesBack;

        public override void OnLoad(ScreenChangeMessage<PageViewModel> message)
        {
        }

        public override void OnNavigateBack(BackNavigationArgs args)
        {
            BackRequests++;
            args.Handled = true;
        }

        public void RaiseBackChanged() => InvalidateBackNavigation();
    }

    internal interface IOrderViewModel : ICleanup
    {
    }

    internal class OrderViewModel : ViewModelBase, IOrderViewModel
    {
        public int CleanupCount { get; private set; }

        public override void Cleanup()
        {
            base.Cleanup();
            CleanupCount++;
        }
    }

    /// <summary>
    /// No view follows from its name; it is shown only through a registration.
    /// </summary>
    internal class ReportViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// A public view model that the name convention's scan meets before its view.
    /// </summary>
    public class InvoiceViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// A public view model with no view.
    /// </summary>
    public class LedgerViewModel : ViewModelBase
    {
    }

    public abstract class BoundView : IView
    {
        public object DataContext { get; set; }
    }

    public class InvoiceView : BoundView
    {
    }

    public class HomeView : BoundView
    {
    }

    public class PageView : BoundView
    {
    }

    public class DialogView : BoundView
    {
    }

    public class ProgressView : BoundView
    {
    }

    public class UserNotificationView : BoundView
    {
    }

    public class OrderWizardView : BoundView
    {
    }

    public class StepView : BoundView
    {
    }

    /// <summary>
    /// A view of another UI toolkit: it has a DataContext but is no IView.
    /// </summary>
    public class OrderView
    {
        public object DataContext { get; set; }
    }
}

namespace Mvvm.Core.Tests
{
    internal class OrderWizardViewModel : WizardViewModel<ScreenChangeMessage<OrderWizardViewModel>, OrderStep>
    {
    }

    internal class OrderStep : WizardStep
    {
        public bool CanBack { get; set; }
        public bool CanNext { get; set; }
        public int Backs { get; private set; }
        public int Cleanups { get; private set; }
        public int Nexts { get; private set; }
        public int Oks { get; private set; }

        public override void Cleanup()
        {
            base.Cleanup();
            Cleanups++;
        }

        protected override bool CanGoBack() => CanBack;
        protected override bool CanGoNext() => CanNext;
        protected override bool CanSelectOk() => true;
        protected override IView CreateView() => new StepView();
        protected override void GoBack() => Backs++;
        protected override void GoNext() => Nexts++;
        protected override void SelectOk() => Oks++;
    }
}
