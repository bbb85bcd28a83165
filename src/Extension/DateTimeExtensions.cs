/*
 * Formats DateTime values as SQL literals and as ISO 8601 text, and marks values as UTC.
 */
using System;
using System.Globalization;
using Infrastructure.Core.Time;

namespace Infrastructure.Core.Extension
{
    public static class DateTimeExtensions
    {
        public static string ToSqlStringFormat(this DateTime dateTime)
        {
            // The invariant culture keeps separators and digits fixed whatever the current culture
            // is.
            return dateTime.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string ToIso8601DateTimeFormat(this DateTime dateTime)
        {
            // DateTime.MinValue counts as no value and gives an empty string; other values go
            // through UtcDateTime.From before formatting.
            return dateTime != DateTime.MinValue ? UtcDateTime.Format(UtcDateTime.From(dateTime)) : string.Empty;
        }

        public static string ToIso8601DateFormat(this DateTime dateTime)
        {
            return dateTime != DateTime.MinValue ? UtcDate.Format(UtcDateTime.From(dateTime)) : string.Empty;
        }

        public static DateTime WithUtcKind(this DateTime date)
        {
            // Only the Kind flag changes; the clock value is not converted.
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }
    }
}
