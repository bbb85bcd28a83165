/*
 * Parses date text with the conventions of the named culture; an unknown culture name or text that
 * cannot be parsed throws.
 */
using System;
using System.Globalization;

namespace Infrastructure.Core.Helpers
{
    public class DateTimeHelper
    {
        public static DateTime ConvertToDateTime(string date, string cultureName)
        {
            var culture = new CultureInfo(cultureName);
            return DateTime.Parse(date, culture);
        }
    }
}
