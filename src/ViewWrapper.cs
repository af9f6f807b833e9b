/*
 * Wraps any view object and reads or writes its DataContext property through reflection, using a
 * lookup done once by name in the constructor.
 */
using System.Reflection;

namespace Mvvm.Core
{
    public class ViewWrapper : IView
    {
        private readonly PropertyInfo _datacontextProperty;

        public ViewWrapper(object view)
        {
            View = view;

            _datacontextProperty = view.GetType().GetRuntimeProperty("DataContext");
        }

        #region IView Members

        public object DataContext
        {
            get { return _datacontextProperty.GetValue(View); }
            set { _datacontextProperty.SetValue(View, value); }
        }

        public object View { get; }

        #endregion
    }
}
