using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Core
{
    /// <summary>
    /// A wizard step is its own view model; its view is bound to it unless the view already has a
    /// DataContext.
    /// </summary>
    public abstract class WizardStep : ViewModelBase
    {
        #region methods

        protected abstract IView CreateView();

        #endregion methods

        #region commands

        /// <summary>
        /// Commands are created on first access and cached. The Can methods default to false, so
        /// every command stays disabled until a subclass overrides it.
        /// </summary>
        private ICommand _backCommand;
        private ICommand _nextCommand;
        private ICommand _okCommand;

        /// <summary>
        ///     Gets a command for moving back to the previous step.
        /// </summary>
        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(GoBack, CanGoBack));

        /// <summary>
        ///     Gets a command for moving to the next step.
        /// </summary>
        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(GoNext, CanGoNext));

        /// <summary>
        ///     Gets a command for completing the workflow from this step.
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));

        /// <summary>
        ///     Determines if the workflow can return to a previous state.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanGoBack() => false;

        /// <summary>
        ///     Determines if the workflow can move to the next state.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanGoNext() => false;

        /// <summary>
        ///     Determines if the workflow has completed from this step.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanSelectOk() => false;

        /// <summary>
        ///     Move to a the previous step if applicable.
        /// </summary>
        protected virtual void GoBack()
        {
        }

        /// <summary>
        ///     Move to the next step if applicable
        /// </summary>
        protected virtual void GoNext()
        {
        }

        /// <summary>
        ///     Completes the workflow from this step.
        /// </summary>
        protected virtual void SelectOk()
        {
        }

        #endregion commands

        #region props

        /// <summary>
        /// Only a non-null view is cached, so a null result from CreateView is retried on the next
        /// access.
        /// </summary>
        private IView _view;

        /// <summary>
        ///     Gets the front-end for this step.
        /// </summary>
        public IView View => _view ?? (_view = InternalCreateView());

        private IView InternalCreateView()
        {
            var view = CreateView();

            // An existing DataContext is kept; only a null one is replaced by this step.
            if (view != null && view.DataContext == null)
                view.DataContext = this;

            return view;
        }
        #endregion props
    }
}
