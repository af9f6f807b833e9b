/*
 * A view is anything with a settable DataContext for its view model.
 */
namespace Mvvm.Core
{
    public interface IView
    {
        object DataContext { get; set; }
    }
}
