/*
 * Carries a back-navigation request through the default MVVM Light messenger: RequestNavigateBack
 * broadcasts a flagged instance, and receivers can mark it Handled.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Mvvm.Core
{
    public class BackNavigationArgs
    {
        public static void RequestNavigateBack()
        {
            Messenger.Default.Send(new BackNavigationArgs {IsBackNavigationRequested = true});
        }


        public bool Handled { get; set; }

        public bool IsBackNavigationRequested { get; private set; }

        public static BackNavigationArgs Invalidate { get;} = new BackNavigationArgs();
    }
}
