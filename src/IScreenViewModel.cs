/*
 * Declares a screen view model's part in navigation: an OK command, a back check and handler, a
 * typed load step and an optional title.
 */
using System.Windows.Input;

namespace Mvvm.Core
{
    public interface IScreenViewModel
    {
        ICommand SelectOkCommand { get; }

        bool CanNavigateBack();

        void OnNavigateBack(BackNavigationArgs args);
    }

    public interface IScreenViewModel<T> : IScreenViewModel
    {
        void OnLoad(T message);
    }

    public interface ITitledScreenViewModel : IScreenViewModel
    {
        string Title { get; }
    }
}
