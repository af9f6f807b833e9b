/*
 * Declares the four logging levels; the extensions run string.Format on their arguments and pass
 * the text to the matching level.
 */
using System;

namespace Mvvm.Core
{
    public interface ILog
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message, Exception exception = null);
    }

    public static class LogExtensions
    {
        /// <summary>
        /// A placeholder with no matching argument makes string.Format throw before anything is
        /// logged.
        /// </summary>
        public static void DebugFormatted(this ILog log, string format, params object[] args)
        {
            log.Debug(string.Format(format, args));
        }

        public static void InfoFormatted(this ILog log, string format, params object[] args)
        {
            log.Info(string.Format(format, args));
        }

        public static void WarnFormatted(this ILog log, string format, params object[] args)
        {
            log.Warn(string.Format(format, args));
        }

        public static void ErrorFormatted(this ILog log, string format, params object[] args)
        {
            // No exception can be passed here, so Error always receives its default null.
            log.Error(string.Format(format, args));
        }
    }
}
