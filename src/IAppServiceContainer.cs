using System;

namespace Mvvm.Core
{
    /// <summary>
    /// The app's service container; the ViewModelLocator builds view models through it.
    /// </summary>
    public interface IAppServiceContainer : IDisposable
    {
        T Get<T>();

        object Get(Type type);
    }
}
