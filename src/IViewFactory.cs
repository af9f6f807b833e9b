/*
 * Declares view lookup by type or by view model, and explicit view model to view registration.
 */
using System;
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public interface IViewFactory
    {
        IView GetView(Type viewType);

        Type GetViewType(ViewModelBase viewModel);

        void Register<TViewModel, TView>()
            where TViewModel : ICleanup
            where TView : IView;
    }
}
