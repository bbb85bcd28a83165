using System;
using System.Globalization;

namespace Infrastructure.Core.Time
{
    /// <summary>
    /// Date-times kept in UTC, written as ISO 8601 date-times such as "2024-03-05T13:07:09Z".
    /// </summary>
    public static class UtcDateTime
    {
        private const string Iso8601DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        /// <summary>
        /// The null date: no value.
        /// </summary>
        public static DateTime? Null
        {
            get { return null; }
        }

        /// <summary>
        /// The start of today's local date, in UTC.
        /// </summary>
        public static DateTime Today
        {
            get { return From(DateTime.Today); }
        }

        /// <summary>
        /// Local and unspecified times are converted to UTC; UTC times are kept.
        /// </summary>
        public static DateTime From(DateTime dateTime)
        {
            return dateTime.ToUniversalTime();
        }

        public static string Format(DateTime utcDateTime)
        {
            return utcDateTime.ToString(Iso8601DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
