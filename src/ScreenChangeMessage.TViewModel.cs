/*
 * A typed screen message that stores its view model in the base class's explicit
 * IViewNavigationControl.ViewModel slot and exposes it as T. On show, it casts the view model
 * supplied by the host to T and, if that model accepts this message type, calls its OnLoad.
 */
using System;
using GalaSoft.MvvmLight;

// ReSharper disable once CheckNamespace

namespace Mvvm.Core
{
    public class ScreenChangeMessage<T> : ScreenChangeMessage where T : ViewModelBase, IScreenViewModel
    {
        public ScreenChangeMessage(T viewmodel, ViewContext context)
        {
            ViewModel = viewmodel;
            ViewContext = context;
        }

        public ScreenChangeMessage(ViewContext context)
        {
            ViewContext = context;
        }

        public T ViewModel
        {
            // The cast throws InvalidCastException if the stored model is not a T; a null model
            // yields null.
            get => (T) GetViewModel();
            protected set => ((IViewNavigationControl) this).ViewModel = value;
        }

        public override ViewModelBase GetViewModel()
        {
            return ((IViewNavigationControl) this).ViewModel;
        }

        public override Type GetViewModelType()
        {
            return typeof(T);
        }

        protected internal override void OnShow(IViewNavigation viewHost, ViewModelBase viewModel, bool isReshow)
        {
            base.OnShow(viewHost, viewModel, isReshow);
            // This runs after base.OnShow, so IsShowing is already true when OnLoad sees the
            // message.
            ViewModel = (T) viewModel;
            // A subclass whose view model takes the subclass, such as ProgressMessage, loads it itself.
            (ViewModel as IScreenViewModel<ScreenChangeMessage<T>>)?.OnLoad(this);
        }
    }
}
