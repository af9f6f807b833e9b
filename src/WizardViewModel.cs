/*
 * Hosts a multi-step wizard screen. Its Back, Next and OK commands forward to the matching
 * commands on the current step, and their CanExecute checks consult those step commands. Assigning
 * CurrentStep records the step and exposes its lazily created view as CurrentStepContent for
 * binding. OK and Close both hide the loaded message, and Cleanup cleans every step that was ever
 * current.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Mvvm.Core.ViewModel;

namespace Mvvm.Core
{
    public abstract class WizardViewModel<T, TStep> : ScreenViewModel<T>
        where T : ScreenChangeMessage
        where TStep : WizardStep
    {
        #region methods

        public virtual bool CanClose() => true;

        private bool CanGoBack() => CurrentStep != null && CurrentStep.BackCommand.CanExecute(null);
        private bool CanGoNext() => CurrentStep != null && CurrentStep.NextCommand.CanExecute(null);

        /// <summary>
        /// Returns false when there is no current step; otherwise the answer comes from the step's
        /// OkCommand, which also defaults to false.
        /// </summary>
        protected override bool CanSelectOk() => CurrentStep != null && CurrentStep.OkCommand.CanExecute(null);

        public override void Cleanup()
        {
            foreach (var step in _steps)
                step.Cleanup();

            _steps.Clear();
        }

        private void GoBack()
        {
            CurrentStep.BackCommand.Execute(null);
        }

        private void GoNext()
        {
            CurrentStep.NextCommand.Execute(null);
        }

        public override void OnLoad(T message)
        {
            Message = message;
        }

        protected override void SelectOk()
        {
            CurrentStep.OkCommand.Execute(null);

            // The wizard's message is hidden only after the step's OK command has returned.
            Message.Hide();
        }

        #endregion methods

        #region props

        private          ICommand                _backCommand;
        private          ICommand                _closeCommand;
        private          TStep                   _currentStep;
        private          IView                   _currentStepContent;
        private          ICommand                _nextCommand;
        private          ICommand                _okCommand;
        /// <summary>
        /// Holds each step that has been made current, once each, so that Cleanup can reach steps
        /// no longer shown.
        /// </summary>
        private readonly List<TStep>             _steps = new List<TStep>();

        public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(GoBack, CanGoBack));

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new RelayCommand(()=>Message.Hide()));

        public TStep CurrentStep
        {
            get { return _currentStep; }
            set
            {
                // Set returns false when the same step is assigned again, so in that case nothing
                // is added and the content is not reassigned.
                if (!Set(ref _currentStep, value))
                    return;

                if (value != null && !_steps.Contains(value))
                    _steps.Add(value);

                // Reading View creates the step's view on first access, and sets its DataContext
                // to the step if the view left it null.
                CurrentStepContent = _currentStep?.View;
            }
        }

        public IView CurrentStepContent
        {
            get { return _currentStepContent; }
            set { Set(ref _currentStepContent, value); }
        }
        public T Message { get; private set; }

        public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(GoNext, CanGoNext));

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk));

        #endregion props
    }
}
