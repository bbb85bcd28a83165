/*
 * Each public method builds a fresh EventBuilder through Prepare, so every event gets its own
 * submitters. Exception, Error and LogExecutionTimeOf submit at once, while PrepareException
 * returns the builder so callers can attach more objects before calling Submit themselves.
 */
using System;
using System.Diagnostics;

namespace Infrastructure.Core.Logging.Insights
{
    /// <summary>
    /// Builds log events whose submitters come from the logTo: keys of the config.
    /// </summary>
    public static class Tracker
    {
        private const string MeasuredTimeKey = "MeasuredTimeInMilliseconds";

        public static EventBuilder PrepareException(Exception exception)
        {
            // The exception type's full name becomes the scope and its message the text, and the
            // exception itself is attached under the key Exception.
            return Prepare(VelvotraLogEventLevel.Exception, exception.GetType().FullName, exception.Message)
                .AddObject("Exception", exception);
        }

        public static void Exception(Exception exception)
        {
            PrepareException(exception).Submit();
        }

        public static void Error(string format, params object[] args)
        {
            // The text comes from string.Format, so a placeholder with no matching argument throws
            // a FormatException before anything is logged.
            Prepare(VelvotraLogEventLevel.Error, typeof(Tracker).Name, string.Format(format, args)).Submit();
        }

        /// <summary>
        /// Runs the action and logs its elapsed time, whether it returns or throws.
        /// </summary>
        public static T LogExecutionTimeOf<T>(string info, Func<T> action)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return action();
            }
            finally
            {
                // This runs in finally, so an action that throws is still timed and logged before
                // its exception reaches the caller. The time is in whole milliseconds, for example
                // 1530 for 1.53 s.
                Prepare(VelvotraLogEventLevel.Info, typeof(Tracker).Name, info)
                    .AddObject(MeasuredTimeKey, stopwatch.ElapsedMilliseconds)
                    .Submit();
            }
        }

        private static EventBuilder Prepare(VelvotraLogEventLevel level, string scopeName, string message)
        {
            var eventBuilder = new EventBuilder(level, scopeName, message);
            eventBuilder.LoadSubmittersFromConfig();
            return eventBuilder;
        }
    }
}
