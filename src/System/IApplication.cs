using Mvvm.Core;

namespace System
{
    /// <summary>
    /// The host application, handed in by the app as Mvvm.Current.
    /// </summary>
    public interface IApplication
    {
        bool IsAdmin { get; }

        IAppServiceContainer Ioc { get; }

        void BeginInvokeOnUI(Action action);

        void InvokeOnUI(Action action);
    }
}
