/*
 * Declares the locator's lookup: a view model of type T in a context, new or shared, with a create
 * callback.
 */
using System;
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public interface IViewModelLocator
    {
        T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T, ViewContext> onCreateAction = null)
            where T : ICleanup;
    }
}
