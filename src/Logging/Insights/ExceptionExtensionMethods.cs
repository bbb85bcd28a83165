/*
 * Lets code write exception.PrepareException(), passing it on to Tracker; nothing is sent until
 * Submit is called.
 */
using System;

namespace Infrastructure.Core.Logging.Insights
{
    public static class ExceptionExtensionMethods
    {
        public static EventBuilder PrepareException(this Exception exception)
        {
            return Tracker.PrepareException(exception);
        }
    }
}
