using System.Collections.Generic;

namespace Mvvm.Core
{
    /// <summary>
    /// The app's view surface: it puts the views that ViewHost hands it on screen.
    /// </summary>
    public interface IViewPresenter
    {
        /// <summary>
        /// Names of the assemblies searched for views by the naming convention.
        /// </summary>
        IEnumerable<string> ViewAssemblies { get; }

        object NotificationContent { get; set; }

        void HideDialog(ScreenRequest request);

        void HideView(ScreenRequest request);

        void ShowDialog(object view, ScreenRequest request);

        void ShowView(object view, ScreenRequest request);
    }
}
