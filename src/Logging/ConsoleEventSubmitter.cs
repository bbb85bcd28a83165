/*
 * Writes each log event to the console as one line with the local time to the millisecond, the
 * level name, the scope and the message.
 */
using System;

namespace Infrastructure.Core.Logging
{
    public class ConsoleEventSubmitter : EventSubmitter
    {
        /// <summary>
        /// Submit to console
        /// </summary>
        public void Submit(VelvotraLogEvent logEvent)
        {
            string message = BuildMessage(logEvent);

            Console.WriteLine(message);
        }

        private string BuildMessage(VelvotraLogEvent logEvent)
        {
            // MeasuredTimeInMilliseconds must be a boxed long for the cast to succeed; it is shown
            // in seconds after an arrow, so 2500 appears as 2.5.
            if (logEvent.Objects.ContainsKey("MeasuredTimeInMilliseconds"))
            {
                return string.Format("[{0}][{1}][{2}] - {3} -> {4}",
                    DateTime.Now.ToString("HH:mm:ss.fff"),
                    Enum.GetName(typeof(VelvotraLogEventLevel), logEvent.Level),
                    logEvent.ScopeName,
                    logEvent.Message,
                    ((long) logEvent.Objects["MeasuredTimeInMilliseconds"]/1000D));
            }

            return string.Format("[{0}][{1}][{2}] - {3}", 
                DateTime.Now.ToString("HH:mm:ss.fff"),
                Enum.GetName(typeof(VelvotraLogEventLevel), logEvent.Level),
                logEvent.ScopeName,
                logEvent.Message);
        }
    }
}
