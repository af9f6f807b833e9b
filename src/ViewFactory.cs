/*
 * Maps view models to views and creates view instances by reflection. A view type comes from an
 * explicit Register mapping; otherwise it is found by replacing "ViewModel" with "View" in the
 * view model's type name and looking that up in a cache, through Type.GetType, and then by
 * scanning the exported types of the presenter's view assemblies. Found types are cached under
 * that name, and loaded assemblies under their assembly name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public class ViewFactory : IViewFactory
    {
        /// <summary>
        /// Loaded view assemblies are cached by name, so each is loaded once.
        /// </summary>
        private readonly Dictionary<string, Assembly> _assemblyCache = new Dictionary<string, Assembly>();
        private readonly IViewPresenter _presenter;
        private readonly Dictionary<Type, Type> _viewModelToView = new Dictionary<Type, Type>();
        private readonly Dictionary<string, Type> _viewTypeCache = new Dictionary<string, Type>();

        public ViewFactory(IViewPresenter presenter, ILog logger)
        {
            _presenter = presenter;
            Logger = logger;
        }

        protected ILog Logger { get; }

        public virtual IView GetView<TOut>() where TOut : IView
        {
            return GetView(typeof(TOut));
        }

        public virtual IView GetView(Type viewType)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the view type;
            // a null type yields a null view.
            var view = viewType != null ? Activator.CreateInstance(viewType) : null;
            if (view is IView createdView)
            {
                return createdView;
            }

            if (view != null)
            {
                Logger.WarnFormatted("View {0} does not implement IView", view);
                // Objects that aren't IView are wrapped rather than rejected, so callers still get
                // an IView.
                return new ViewWrapper(view);
            }

            Logger.WarnFormatted("Failed to find view for {0}", viewType);
            return null;
        }

        /// <summary>
        ///     Returns an View for the specified ViewModel. Use it only when you don't have the GenericType, overwise
        ///     use <see cref="GetViewForViewModel{TViewModel}" />
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns>An instance of View or null, when the was no set mapping</returns>
        public IView GetView(ICleanup viewModel)
        {
            var viewType = GetViewType(viewModel);
            return GetView(viewType);
        }

        public IView GetViewForViewModel<TViewModel>() where TViewModel : ICleanup
        {
            var viewModelType = typeof(TViewModel);
            var viewType = GetViewType(viewModelType);
            return GetView(viewType);
        }

        public Type GetViewType(ICleanup viewModel)
        {
            // Uses the runtime type, so a derived view model resolves to its own view name rather
            // than the base class's.
            var viewModelType = viewModel.GetType();
            return GetViewType(viewModelType);
        }

        public Type GetViewType(ViewModelBase viewModel)
        {
            var viewModelType = viewModel.GetType();
            return GetViewType(viewModelType);
        }

        /// <summary>
        ///     Returns the view type for the specified ViewModel type
        /// </summary>
        /// <param name="viewModelType"></param>
        /// <returns>The view type or null, when no view was found</returns>
        private Type GetViewType(Type viewModelType)
        {
            Type type;
            string viewTypeName;
            if (_viewModelToView.ContainsKey(viewModelType))
            {
                // Registered mappings win over the name lookup; the view's own name becomes the
                // cache key.
                type = _viewModelToView[viewModelType];
                viewTypeName = type.Name;
            }
            else
            {
                // Replace acts on every occurrence: OrderViewModel becomes OrderView, while a name
                // without "ViewModel" stays unchanged.
                viewTypeName = viewModelType.Name.Replace("ViewModel", "View");
                // Type.GetType gets a bare name without a namespace, so it only finds types in the
                // global namespace of the calling assembly or the core library; otherwise the
                // assembly scan below runs.
                type = _viewTypeCache.ContainsKey(viewTypeName) ? _viewTypeCache[viewTypeName] : Type.GetType(viewTypeName);
            }

            // try to find the type if it wasn't found in the current assembly
            if (type == null && _presenter.ViewAssemblies != null)
            {
                foreach (var viewAssemblyName in _presenter.ViewAssemblies)
                {
                    // Assembly.Load throws if a listed assembly can't be found.
                    var assembly = _assemblyCache.ContainsKey(viewAssemblyName)
                        ? _assemblyCache[viewAssemblyName]
                        : Assembly.Load(new AssemblyName(viewAssemblyName));
                    if (!_assemblyCache.ContainsKey(viewAssemblyName))
                    {
                        _assemblyCache.Add(viewAssemblyName, assembly);
                    }

                    foreach (var exportedType in assembly.ExportedTypes)
                    {
                        // Prefix match first, then substring. The first exported type in
                        // enumeration order wins, so "OrderView" also matches "OrderViewHeader" if
                        // it comes first; the view model itself, which matches too, is skipped.
                        if (exportedType.Name.StartsWith(viewTypeName) && exportedType != viewModelType)
                        {
                            type = exportedType;
                            break;
                        }
                    }

                    // The substring search runs only when this assembly has no prefix match, and
                    // before the next assembly is tried.
                    if (type == null)
                    {
                        foreach (var exportedType in assembly.ExportedTypes)
                        {
                            if (exportedType.Name.Contains(viewTypeName) && exportedType != viewModelType)
                            {
                                type = exportedType;
                                break;
                            }
                        }
                    }

                    // The first assembly with any match ends the search, so the order of
                    // ViewAssemblies decides between duplicates.
                    if (type != null)
                    {
                        break;
                    }
                }
            }

            if (type == null)
            {
                // Failure is logged and null is returned; a failed name isn't cached, so the scan
                // repeats on every later call.
                Logger.ErrorFormatted("Failed to find view for {0}", viewModelType);
            }
            else if (!_viewTypeCache.ContainsKey(viewTypeName))
            {
                _viewTypeCache.Add(viewTypeName, type);
            }

            return type;
        }

        public void Register<TViewModel, TView>()
            where TViewModel : ICleanup
            where TView : IView
        {
            var viewModelType = typeof(TViewModel);
            // Registering the same pair twice is allowed; a different view for a view model that
            // is already mapped throws.
            if (_viewModelToView.ContainsKey(viewModelType))
            {
                if (_viewModelToView[viewModelType] != typeof(TView))
                {
                    throw new InvalidOperationException("ViewModel type was already registered previously");
                }
            }
            else
            {
                // A mapping registered after a name-based lookup for that view model still takes
                // effect, since mappings are checked before the cache.
                _viewModelToView.Add(typeof(TViewModel), typeof(TView));
            }
        }
    }
}
