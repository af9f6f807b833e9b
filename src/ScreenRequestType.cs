/*
 * Chooses whether a request shows a full screen or a dialog.
 */
namespace Mvvm.Core
{
    public enum ScreenRequestType
    {
        Screen,
        Dialog
    }
}
