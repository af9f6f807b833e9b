/*
 * Declares a control holding a view and view model, told by the navigation host when shown,
 * reshown or hidden.
 */
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public interface IViewNavigationControl
    {
        IView View { get; set; }

        ViewModelBase ViewModel { get; set; }

        void OnHidden(IViewNavigation viewHost);

        void OnShow(IViewNavigation viewHost, ViewModelBase viewModel, bool isReshow);
    }
}
