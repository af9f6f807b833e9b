/*
 * Tracks the work items created by Send in one static list shared by all threads and guarded by a
 * lock on it; Hide removes one and logs it once, Cleanup empties the list without logging, and
 * nothing is logged while Logger is unset.
 */
using System.Collections.Generic;
using Mvvm.Core.ViewModel;

namespace Mvvm.Core.Notification
{
    /// <summary>
    /// The work in progress while a progress dialog is shown: sent when it shows, hidden with it.
    /// </summary>
    public class WorkingMessage
    {
        private static readonly List<WorkingMessage> Active = new List<WorkingMessage>();
        private readonly ProgressMessage _message;

        private WorkingMessage(ProgressMessage message)
        {
            _message = message;
        }

        public static ILog Logger { get; set; }

        public static void Cleanup()
        {
            lock (Active)
            {
                Active.Clear();
            }
        }

        public void Hide()
        {
            lock (Active)
            {
                // A second Hide, or one after Cleanup, finds nothing to remove and logs nothing.
                if (!Active.Remove(this))
                {
                    return;
                }
            }

            // Status is read now, so it shows any change made since Send.
            Logger?.DebugFormatted("Work done: {0}", _message.Status);
        }

        public static WorkingMessage Send(ProgressMessage message)
        {
            var workingMessage = new WorkingMessage(message);
            lock (Active)
            {
                Active.Add(workingMessage);
            }

            Logger?.DebugFormatted("Working: {0}", message.Status);
            return workingMessage;
        }
    }
}
