using System;
using System.Globalization;

namespace Infrastructure.Core.Time
{
    /// <summary>
    /// UTC dates, written as ISO 8601 dates such as "2024-03-05".
    /// </summary>
    public static class UtcDate
    {
        private const string Iso8601DateFormat = "yyyy-MM-dd";

        public static string Format(DateTime utcDateTime)
        {
            return utcDateTime.ToString(Iso8601DateFormat, CultureInfo.InvariantCulture);
        }
    }
}
