/*
 * Guard helpers that throw when a value is null and simply return otherwise.
 */
using System;

namespace Infrastructure.Core.Helpers
{
    public static class ExceptionHelper
    {
        public static void ThrowArgumentNullException(object value, string paramName)
        {
            if (value == null) throw new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Also tests for null but throws ArgumentException; when no message is given, paramName is
        /// passed as the message.
        /// </summary>
        public static void ThrowArgumentException(object value, string paramName, string additionalMessage = null)
        {
            if (value != null) return;

            if (string.IsNullOrEmpty(additionalMessage)) throw new ArgumentException(paramName);
            throw new ArgumentException(additionalMessage, paramName);
        }
    }
}
