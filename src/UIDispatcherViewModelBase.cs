/*
 * Raises every property change via BeginInvokeOnUI on System.Mvvm.Current, so the event fires
 * asynchronously on the UI thread and needs Current to be set.
 */
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public abstract class UIDispatcherViewModelBase : ViewModelBase
    {
        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            System.Mvvm.Current.BeginInvokeOnUI(() => base.RaisePropertyChanged(propertyName));
        }
    }
}
