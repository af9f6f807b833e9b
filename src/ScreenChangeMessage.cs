/*
 * Base class for a request to show or hide one screen. Show and Hide route the message through
 * ScreenChangerHub, and a view host calls back through the explicit IViewNavigationControl members
 * when the screen appears or disappears. The explicit OnShow stores the view model before calling
 * the overridable OnShow, and the explicit OnHidden clears IsShowing before calling the
 * overridable OnHidden. The view is held strongly while shown and weakly afterwards, so a hidden
 * view can still be reached until it is collected.
 */
using System;
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public abstract class ScreenChangeMessage : IViewNavigationControl
    {
        private bool _isShowing;
        private IView _view;
        private WeakReference<IView> _viewWeak;

        /// <summary>
        /// The constructor is internal, so subclasses can only be declared in this assembly; it
        /// defaults to the Application context and sets NewInstance to true.
        /// </summary>
        internal ScreenChangeMessage()
        {
            ViewContext = ViewContext.Application;
            NewInstance = true;
        }

        public AnimationType Animation { get; set; }

        public bool IsBackPrevented { get; set; }

        public bool IsHideRequested { get; private set; }

        public bool IsNavigationPrevented { get; set; }

        public bool IsReshow { get; private set; }

        public bool IsShowing
        {
            get
            {
                return _isShowing;
            }
            protected set
            {
                // IsShowingChanged is raised only on a real change, so a repeated OnShow for a
                // reshow doesn't fire it twice.
                if (_isShowing != value)
                {
                    _isShowing = value;
                    RaiseIsShowingChanged();
                }
            }
        }

        public bool NewInstance { get; set; }

        public Notification.NotificationPriority Priority { get; set; }

        public ScreenRequestType Type { get; set; }

        public IView View
        {
            get
            {
                if (_view != null)
                {
                    return _view;
                }

                IView v;
                if (_viewWeak != null && _viewWeak.TryGetTarget(out v))
                {
                    return v;
                }

                return null;
            }
            internal set
            {
                // Both references are set; the weak one keeps the view reachable after OnHidden
                // drops the strong one.
                _view = value;
                if (_viewWeak == null)
                {
                    _viewWeak = new WeakReference<IView>(value);
                }
                else
                {
                    _viewWeak.SetTarget(value);
                }
            }
        }

        IView IViewNavigationControl.View
        {
            get => View;
            set => View = value;
        }

        public ViewContext ViewContext { get; set; }

        ViewModelBase IViewNavigationControl.ViewModel { get; set; }
        public abstract ViewModelBase GetViewModel();
        public abstract Type GetViewModelType();

        public void Hide()
        {
            // A second Hide before OnHidden is ignored, so the hub gets one hide request until
            // Show or OnHidden clears the flag.
            if (IsHideRequested)
            {
                return;
            }

            IsHideRequested = true;
            ScreenChangerHub.SendHideScreenRequest(this);
        }

        protected internal virtual void OnHidden(IViewNavigation viewHost)
        {
            IsHideRequested = false;
            RaiseHidden();
            // Only the strong reference is dropped; View keeps returning the view through the weak
            // reference until it is collected.
            _view = null;
        }

        void IViewNavigationControl.OnHidden(IViewNavigation viewHost)
        {
            IsShowing = false;
            OnHidden(viewHost);
        }

        protected internal virtual void OnShow(IViewNavigation viewHost, ViewModelBase viewModel, bool isReshow)
        {
            IsReshow = isReshow;
            IsShowing = true;
        }

        void IViewNavigationControl.OnShow(IViewNavigation viewHost, ViewModelBase viewModel, bool isReshow)
        {
            ((IViewNavigationControl) this).ViewModel = viewModel;
            OnShow(viewHost, viewModel, isReshow);
        }

        protected virtual void RaiseHidden()
        {
            Hidden?.Invoke(this, EventArgs.Empty);
        }

        public virtual void RaiseInvalidate()
        {
            Invalidate?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseIsShowingChanged()
        {
            IsShowingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            // Clearing a pending hide lets a later Hide send a new request.
            IsHideRequested = false;
            ScreenChangerHub.SendShowScreenRequest(this);
        }

        public event EventHandler Hidden;

        public bool IsBackRequired { get; set; }

        public event EventHandler Invalidate;

        public event EventHandler<EventArgs> IsShowingChanged;

        public static ScreenChangeMessage<T> Show<T>(ViewContext context, T viewModel = null)
            where T : ViewModelBase, IScreenViewModel
        {
            // A null viewModel leaves the message's view model null until the host supplies one in
            // OnShow.
            var sc = new ScreenChangeMessage<T>(viewModel, context);
            sc.Show();
            return sc;
        }
    }
}
