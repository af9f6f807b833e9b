/*
 * A static relay between screen messages and whichever view host subscribes. Show and hide
 * requests become ScreenRequest events, raised on the UI thread through System.Mvvm.Current when
 * an application is set, and synchronously on the calling thread otherwise.
 */
using System;

namespace Mvvm.Core
{
    public static class ScreenChangerHub
    {
        private static void RaiseHideScreenRequest(ScreenRequest e)
        {
            // The handler is copied before the null check, so an unsubscribe on another thread
            // can't null it between the check and the call.
            var handler = HideScreenRequested;
            if (handler == null)
            {
                return;
            }
            if (System.Mvvm.Current != null)
            {
                System.Mvvm.Current.InvokeOnUI(() => handler(null, e));
            }
            else
            {
                handler(null, e);
            }
        }

        private static void RaiseShowScreenRequest(ScreenChangeMessage msg)
        {
            if (System.Mvvm.Current != null)
            {
                // Unlike hide, the show event is read inside the callback, so it reaches whoever
                // is subscribed at dispatch time; the sender is the message rather than null.
                System.Mvvm.Current.InvokeOnUI(() => ShowScreenRequested?.Invoke(msg, new ScreenRequest(msg)));
            }
            else
            {
                ShowScreenRequested?.Invoke(msg, new ScreenRequest(msg));
            }
        }

        internal static void SendHideScreenRequest(ScreenChangeMessage screenMessage)
        {
            RaiseHideScreenRequest(new ScreenRequest(screenMessage));
        }

        internal static void SendShowScreenRequest(ScreenChangeMessage screenMessage)
        {
            RaiseShowScreenRequest(screenMessage);
        }

        public static event EventHandler<ScreenRequest> HideScreenRequested;

        public static event EventHandler<ScreenRequest> ShowScreenRequested;
    }
}
