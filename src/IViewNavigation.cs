/*
 * Declares showing and hiding one screen described by a ScreenRequest.
 */
namespace Mvvm.Core
{
    public interface IViewNavigation
    {
        void HideView(ScreenRequest request);

        void ShowView(ScreenRequest request);
    }
}
