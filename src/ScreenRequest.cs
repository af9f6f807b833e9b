/*
 * Wraps a ScreenChangeMessage as the event payload for hosts, forwarding View, ViewModel and the
 * show/hide callbacks to the message through its IViewNavigationControl interface. Equality
 * depends only on the wrapped message, so a hide request and a show request built for the same
 * message compare equal and hash alike.
 */
using System;
using GalaSoft.MvvmLight;

namespace Mvvm.Core
{
    public class ScreenRequest : IEquatable<ScreenRequest>, IViewNavigationControl
    {
        public ScreenRequest(ScreenChangeMessage message)
        {
            Message = message;
        }

        public IViewNavigationControl Control
        {
            get { return Message; }
        }

        public bool IsReshow { get; set; }

        public ScreenChangeMessage Message { get; }

        public ScreenRequestType Type => Message.Type;

        public IView View
        {
            get => Control.View;
            set => Control.View = value;
        }

        public ViewModelBase ViewModel
        {
            // Reads go through the message's GetViewModel but writes go to the interface slot; for
            // ScreenChangeMessage<T> both reach the same stored value.
            get => Message.GetViewModel();
            set => Control.ViewModel = value;
        }

        public bool Equals(ScreenRequest other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(Message, other.Message);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // This is an exact type check, so a subclass instance never equals a plain
            // ScreenRequest.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ScreenRequest) obj);
        }

        public override int GetHashCode()
        {
            return Message == null ? 0 : Message.GetHashCode();
        }

        public void OnHidden(IViewNavigation viewHost)
        {
            Control.OnHidden(viewHost);
        }

        public void OnShow(IViewNavigation viewHost, ViewModelBase viewModel, bool isReshow)
        {
            // Calls the explicit interface member, so the view model is stored before the
            // message's overridable OnShow runs.
            Control.OnShow(viewHost, viewModel, isReshow);
        }

        public static bool operator ==(ScreenRequest left, ScreenRequest right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ScreenRequest left, ScreenRequest right)
        {
            return !Equals(left, right);
        }
    }
}
