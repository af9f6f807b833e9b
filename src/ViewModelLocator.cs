using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Mvvm.Core.Notification;

namespace Mvvm.Core
{
    /// <summary>
    /// Caches screen view models by context, instance token and type, and answers show, hide and
    /// context-cleaning requests from the static hubs.
    /// </summary>
    public class ViewModelLocator : IDisposable, IViewModelLocator
    {
        private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();
        private readonly Dictionary<ViewModelKey, ICleanup> _viewModels = new Dictionary<ViewModelKey, ICleanup>();
        private IViewNavigation _viewHost;

        public ViewModelLocator(IAppServiceContainer container)
        {
            // Container is static, so a second locator throws here, before it subscribes to the
            // hubs or touches any other static state.
            if (Container != null)
                throw new InvalidOperationException("Only 1 View Model locator instance should be created.");

            Logger = container.Get<ILog>();

            ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;
            ScreenChangerHub.ShowScreenRequested += WhenShowScreenRequested;
            ScreenChangerHub.HideScreenRequested += WhenHideScreenRequested;

            WorkingMessage.Logger = Logger;

            Container = container;
        }

        public static IAppServiceContainer Container { get; private set; }

        protected ILog Logger { get; }

        /// <summary>
        /// Resolved from the container on first use and cached; Dispose clears the cached host.
        /// </summary>
        public IViewNavigation ViewHost => _viewHost ?? (_viewHost = Container.Get<IViewNavigation>());
        #region IDisposable Members

        public void Dispose()
        {
            // Unsubscribing first keeps hub requests from reaching this instance while its cache
            // is torn down.
            ViewContextHub.ViewContextCleaning -= WhenViewContextIsCleaning;
            ScreenChangerHub.ShowScreenRequested -= WhenShowScreenRequested;
            ScreenChangerHub.HideScreenRequested -= WhenHideScreenRequested;

            _viewHost = null;

            Cleanup();

            Container.Dispose();
        }

        #endregion

        //our container for mappings and set up our container
        public void Bind<T, T1>() where T : ICleanup where T1 : class, ICleanup, T
        {
            // The first mapping for a type wins; later Bind calls for the same type are ignored
            // without error.
            if (_mappings.ContainsKey(typeof(T))) //if we have all ready been mapped, the just return
                return;

            _mappings.Add(typeof(T), typeof(T1));
        }

        //removes a specific view model from our view model list
        private void CleanSpecificContext(ViewContext viewContext)
        {
            // Keys are collected and removed after the loop because removing from a Dictionary
            // while enumerating its keys throws.
            var toClean = new List<ViewModelKey>();
            foreach (var key in _viewModels.Keys.Where(key => key.Context == viewContext))
            {
                _viewModels[key].Cleanup();
                toClean.Add(key);
            }

            foreach (var key in toClean) _viewModels.Remove(key);
        }

        //releases everything this factory is holding.
        public virtual void Cleanup()
        {
            // This also disposes the shared container and clears WorkingMessage, so it ends the
            // locator rather than just emptying the cache.
            foreach (var viewModel in _viewModels.Values) viewModel?.Cleanup();

            _viewModels.Clear();

            Container?.Dispose();

            WorkingMessage.Cleanup();
        }

        private void CleanUpContext(ViewContext viewContext)
        {
            // Application clears every cached view model, whatever its context.
            if (viewContext == ViewContext.Application)
            {
                foreach (var viewModel in _viewModels.Values)
                    viewModel.Cleanup();
                _viewModels.Clear();
                return;
            }

            // CleanOnMain also drops entries stored under Any before dropping its own.
            if (viewContext == ViewContext.CleanOnMain)
                CleanSpecificContext(ViewContext.Any);

            CleanSpecificContext(viewContext);
        }

        /// <summary>
        ///     Gets a view model from the kernel
        /// </summary>
        /// <typeparam name="T">The type requested</typeparam>
        /// <param name="context">The context of the view model.</param>
        /// <param name="newInstance">
        ///     Indicates if a new instance of the view model should be retrieved, or if the current instance
        ///     should be returned.  Using a current instance, does not constitute a memory leak.
        /// </param>
        /// <param name="onCreateAction">An action to run immediately upon the view model being created</param>
        /// <returns>The view model</returns>
        public T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null)
            where T : ICleanup =>
            (T)GetFromKernel(typeof(T), context, newInstance, onCreateAction == null ? null : new Func<ICleanup, ViewContext>(vm => onCreateAction.Invoke((T)vm)));

        /// <summary>
        ///     Gets a view model from the kernel
        /// </summary>
        /// <param name="viewModelType">The type being requested</param>
        /// <param name="context">The context of the view model.</param>
        /// <param name="newInstance">
        ///     Indicates if a new instance of the view model should be retrieved, or if the current instance
        ///     should be returned.  Using a current instance, does not constitute a memory leak.
        /// </param>
        /// <param name="onCreateAction">An action to run immediately upon the view model being created</param>
        /// <returns>The view model</returns>
        public ICleanup GetFromKernel(Type viewModelType, ViewContext context, bool newInstance = true, Func<ICleanup, ViewContext> onCreateAction = null)
        {
            // A fresh Guid gives a key that matches no stored entry in the same context, so a new
            // instance is built; Guid.Empty lets repeated requests share one instance per context
            // and type.
            var token = (newInstance) ? Guid.NewGuid() : Guid.Empty;

            // Both resolution and the cache key use the mapped concrete type when a mapping
            // exists.
            var requestType = _mappings.ContainsKey(viewModelType) ? _mappings[viewModelType] : viewModelType;

            var key = new ViewModelKey(context, token, requestType);

            if (_viewModels.ContainsKey(key))
                return _viewModels[key];

            // An Any key hashes by type alone while other keys also mix in context and token, so
            // the lookup above only finds entries stored under Any. This scan uses Equals, where
            // Any matches any context, and returns the first entry of that type.
            if (context == ViewContext.Any) //handles ANY Context grabs.
            {
                foreach (var entry in _viewModels)
                {
                    if (!entry.Key.Equals(key))
                        continue;
                    return entry.Value;
                }
            }

            var viewModel = (ICleanup)Container.Get(requestType);

            // None-context view models are neither cached nor passed to onCreateAction.
            if (context == ViewContext.None)
                return viewModel;

            if (context == ViewContext.Any)
            {
                if (onCreateAction == null)
                    throw new InvalidOperationException("If the ANY context is being used it must provide an on create action that returns the default view context.  The context is not assumed.");

                // For Any, onCreateAction runs once, here, and its result picks the storage context.
                key = new ViewModelKey(onCreateAction.Invoke(viewModel), token, requestType);
            }
            else
                onCreateAction?.Invoke(viewModel);

            _viewModels.Add(key, viewModel);

            return viewModel;
        }

        /// <summary>
        ///     Retrieves the view context by searching for the view model instance specified.
        /// </summary>
        /// <param name="viewModel">The view model instance</param>
        /// <returns>The associated context or null if not found</returns>
        public ViewContext GetViewContext(ICleanup viewModel)
        {
            if (viewModel == null)
                return null;

            if (_viewModels == null)
                return null;

            foreach (var entry in _viewModels)
            {
                if (!entry.Value.Equals(viewModel))
                    continue;

                return entry.Key.Context;
            }

            return null;
        }

        protected virtual void OnHideScreenRequested(object sender, ScreenRequest screenRequest) =>
            this.ViewHost.HideView(screenRequest);

        protected virtual void OnShowScreenRequested(object sender, ScreenRequest screenRequest)
        {
            // Precedence: the request's view model, then the message's, then a kernel instance,
            // defaulting to the Application context.
            screenRequest.ViewModel =
                screenRequest.ViewModel ??
                screenRequest.Message.GetViewModel() ?? (ViewModelBase)GetFromKernel(screenRequest.Message.GetViewModelType(), screenRequest.Message.ViewContext ?? ViewContext.Application, screenRequest.Message.NewInstance);

            this.ViewHost.ShowView(screenRequest);
        }

        private void WhenHideScreenRequested(object sender, ScreenRequest e) =>
            OnHideScreenRequested(sender, e);

        private void WhenShowScreenRequested(object sender, ScreenRequest e) =>
            OnShowScreenRequested(sender, e);

        private void WhenViewContextIsCleaning(object sender, ViewContext viewContext)
        {
            CleanUpContext(viewContext);
        }

        /// <summary>
        /// Any matches any context of the same type; other contexts must match in both context and
        /// token.
        /// </summary>
        private class ViewModelKey
        {
            private readonly Guid _token;
            private readonly Type _type;

            public ViewModelKey(ViewContext context, Guid token, Type type)
            {
                if (type == null)
                    throw new ArgumentNullException(nameof(type));

                Context = context;
                _token = token;
                _type = type;
            }

            public ViewContext Context { get; }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                // Both operands are typed as object here, so this compares references and does not
                // call the overloaded operator.
                if (this == obj)
                    return true;

                if (obj.GetType() != GetType())
                    return false;

                return Equals((ViewModelKey)obj);
            }

            private bool Equals(ViewModelKey other)
            {
                if (_type != other._type)
                    return false;

                //If either is any, equals..all the same otherwise
                if (Context == ViewContext.Any || other.Context == ViewContext.Any)
                    return true;

                if (Context == other.Context)
                    return _token.Equals(other._token);

                return false; //different object
            }

            public override int GetHashCode()
            {
                if (Context == ViewContext.Any)
                    return _type.GetHashCode();

                // Unchecked lets the multiplications wrap on overflow instead of throwing.
                unchecked
                {
                    var hashCode = Context.GetHashCode();
                    hashCode = (hashCode*397) ^ _token.GetHashCode();
                    hashCode = (hashCode*397) ^ (_type?.GetHashCode() ?? 0);
                    return hashCode;
                }
            }

            public override string ToString() => $"{Context}, {_type} -- {_token}";

            /// <summary>
            /// The static object.Equals handles null operands before calling the overridden Equals.
            /// </summary>
            public static bool operator ==(ViewModelKey left, ViewModelKey right) =>
                Equals(left, right);

            public static bool operator !=(ViewModelKey left, ViewModelKey right) =>
                !Equals(left, right);
        }
    }
}
