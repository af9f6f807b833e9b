/*
 * A process-wide holder of the current view context, which starts as Application, plus events
 * announcing context switches and cleanups. ChangeViewContext records the old value before
 * replacing it so the event carries both, and it fires even when the new context equals the old
 * one.
 */
using System;

namespace Mvvm.Core
{
    /// <summary>
    /// Carries the context before and after a ChangeViewContext call.
    /// </summary>
    public class ViewContextChangedEventArgs
    {
        public ViewContextChangedEventArgs(ViewContext previous, ViewContext current)
        {
            Previous = previous;
            Current = current;
        }

        public ViewContext Current { get; }

        public ViewContext Previous { get; }
    }

    public static class ViewContextHub
    {
        /// <summary>
        /// The setter is private, so only ChangeViewContext moves it.
        /// </summary>
        public static ViewContext CurrentContext { get; private set; } = ViewContext.Application;

        public static void ChangeViewContext(object sender, ViewContext context)
        {
            var oldContext = CurrentContext;
            CurrentContext = context;
            RaiseCurrentViewContextChanged(sender, new ViewContextChangedEventArgs(oldContext, CurrentContext));
        }

        public static void CleanViewContext(object sender, ViewContext context)
        {
            // Cleaning is raised before Cleaned, synchronously, so all Cleaning handlers finish
            // before any Cleaned handler runs; nothing is stored.
            RaiseViewContextCleaning(sender, context);
            RaiseViewContextCleaned(sender, context);
        }

        public static event EventHandler<ViewContextChangedEventArgs> CurrentViewContextChanged;

        private static void RaiseCurrentViewContextChanged(object sender, ViewContextChangedEventArgs e)
        {
            CurrentViewContextChanged?.Invoke(sender, e);
        }

        public static event EventHandler<ViewContext> ViewContextCleaned;

        private static void RaiseViewContextCleaned(object sender, ViewContext e)
        {
            ViewContextCleaned?.Invoke(sender, e);
        }

        public static event EventHandler<ViewContext> ViewContextCleaning;

        private static void RaiseViewContextCleaning(object sender, ViewContext e)
        {
            ViewContextCleaning?.Invoke(sender, e);
        }
    }
}
