using System;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Core
{
    /// <summary>
    ///     A command whose sole purpose is to relay its functionality to other objects by invoking delegates. The default
    ///     return value for the CanExecute method is 'true'. This class does not allow you to accept command parameters in the
    ///     Execute and CanExecute callback methods.
    ///     The execute-callback methods are being hold with an strong reference, unlike the original
    /// </summary>
    public class StrongRelayCommand : RelayCommand
    {
        /// <summary>
        ///     Initializes a new instance of the RelayCommand class that
        ///     can always execute.
        /// </summary>
        /// <param name="execute">
        ///     The execution logic.
        /// </param>
        public StrongRelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the RelayCommand class.
        /// </summary>
        /// <param name="execute">
        ///     The execution logic.
        /// </param>
        /// <param name="canExecute">
        ///     The execution status logic.
        /// </param>
        public StrongRelayCommand(Action execute, Func<bool> canExecute)
            : base(execute, canExecute)
        {
            // Runs after the base constructor has already been given execute, so this check comes
            // second.
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            // Keeping the delegates in properties holds strong references to them. A lambda that
            // captures a view model keeps that model reachable for as long as this command lives.
            ExecuteAction = execute;
            CanExecuteFunction = canExecute;
        }

        /// <summary>
        /// Null when the one-argument constructor was used.
        /// </summary>
        public Func<bool> CanExecuteFunction { get; }
        public Action ExecuteAction { get; }
    }
}
