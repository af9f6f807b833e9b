using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Core.ViewModel
{
    /// <summary>
    /// Base for screens loaded from a message of type T. Next and OK commands are created on first
    /// access and cached. The Can methods default to false, so both stay disabled until overridden,
    /// and back navigation is refused unless CanNavigateBack is overridden.
    /// </summary>
    public abstract class ScreenViewModel<T> : ViewModelBase, IScreenViewModel<T> where T : ScreenChangeMessage
    {
        #region IScreenViewModel<T> Members
        /// <summary>
        /// Called when view is being shown.
        /// </summary>
        public abstract void OnLoad(T message);
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets a command that moves the workflow to the next state. Use <see cref="RaiseCanNavigateNextChanged"/> to trigger changes to the command execution.
        /// </summary>
        public ICommand NavigateNextCommand => _navigateNextCommand ?? (_navigateNextCommand = new RelayCommand(NavigateNext, CanNavigateNext));

        /// <summary>
        /// Gets a command that completes this view model instance. Use <see cref="RaiseCanSelectOkChanged"/> to trigger changes to the command execution.
        /// </summary>
        public ICommand SelectOkCommand => _selectOkCommand ?? (_selectOkCommand = new RelayCommand(SelectOk, CanSelectOk));

        /// <summary>
        /// Fields keep the RelayCommand type so the Raise helpers can refresh them. Raising before
        /// the command is first read does nothing, and a command re-reads its Can method when
        /// created.
        /// </summary>
        private RelayCommand _navigateNextCommand;

        private RelayCommand _selectOkCommand;

        #endregion

        #region Public Methods and Operators

        
        /// <summary>
        /// Determines if navigating back from this view model is allowed.
        /// </summary>
        /// <returns></returns>
        public virtual bool CanNavigateBack() => false;

        /// <summary>
        /// Determines if the workflow can move to the next state.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanNavigateNext() => false;

        /// <summary>
        /// Determines if the workflow can be completed.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanSelectOk() => false;

        /// <summary>
        /// Invalidates the backing interactions with the screen-navigation subsystem.
        /// </summary>
        protected void InvalidateBackNavigation() =>
            MessengerInstance.Send(BackNavigationArgs.Invalidate);

        /// <summary>
        /// Moves the work-flow to the next state.
        /// </summary>
        protected virtual void NavigateNext()
        {
        }

        /// <summary>
        /// Checks to see if navigating back was invalidated.
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnNavigateBack(BackNavigationArgs args)
        {
        }

        /// <summary>
        /// Raises navigates next commands execution changed event.
        /// </summary>
        protected void RaiseCanNavigateNextChanged() =>
            _navigateNextCommand?.RaiseCanExecuteChanged();

        /// <summary>
        /// Raises the select ok command execution changed event.
        /// </summary>
        protected void RaiseCanSelectOkChanged() =>
            _selectOkCommand?.RaiseCanExecuteChanged();

        /// <summary>
        /// Completes the work-flow.
        /// </summary>
        protected virtual void SelectOk()
        {
        }

        #endregion
    }
}
