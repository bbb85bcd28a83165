using System;
using System.Linq;
using System.Text;
using System.Globalization;
using Infrastructure.Core.Time;

namespace Infrastructure.Core.Extension
{
    public static class StringExtensions
    {
        /// <summary>
        /// Both sides are upper-cased invariantly and stripped of accents, so "Camión" contains
        /// "CAMION". Throws if either side is null.
        /// </summary>
        public static bool ContainsIgnoringDiacriticsAndCaseSensitive(this string source, string target)
        {
            string sourceUpperAndRemovedDiacritics = source.ToUpperInvariant().RemoveDiacritics();
            string targetUpperAndRemovedDiacritics = target.ToUpperInvariant().RemoveDiacritics();
            return (sourceUpperAndRemovedDiacritics.Contains(targetUpperAndRemovedDiacritics));
        }

        public static String[] SplitWithoutSpaces(this string text)
        {
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
        
        /// <summary>
        /// Example: "report" with "pdf" gives "report.pdf"; the extension must not start with a
        /// dot.
        /// </summary>
        public static String ToFileName(this string text, String extension)
        {
            return text + "."+ extension;
        }
        
        /// <summary>
        /// An empty string returns true because All over no characters is true; Unicode digits
        /// other than 0-9 also pass.
        /// </summary>
        public static bool IsInt(this string text)
        {
            return text.All(Char.IsDigit);
        }
        /// <summary>
        ///   collapses each run of consecutive spaces into a single space.
        /// </summary>
        /// <param name="text">original input</param>
        /// <returns> output with no repeated spaces</returns>
        public static String RemoveSpaces(this string text)
        {
            // Concatenates per character, so cost grows quadratically with input length.
            string result = "";

            // Counts consecutive spaces; only the first of each run is kept, so "a   b" becomes "a
            // b". Leading and trailing runs remain as one space.
            int consecutiveSpaces = 0;
            foreach (char ch in text)
            {
                if (ch != ' ')
                {
                    result += ch;
                    consecutiveSpaces = 0;
                }
                else
                {
                    consecutiveSpaces++;
                    if (consecutiveSpaces == 1)
                        result += ch;
                }
            }
            return result;
        }
        
        private static string RemoveDiacritics(this String text)
        {
            // Decomposes to FormD, drops combining marks, then recomposes, so "é" becomes "e".
            return new string(text.Normalize(NormalizationForm.FormD)
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(
                    NormalizationForm.FormC);
        }
        
        /// <summary>
        /// Converts a string with ISO8601 Format to a DateTime?
        /// If Source is null or empty, result("") is Null Date 
        /// If Source not null and not empty, result is a DateTime?, to UTC if the Source is valid else Null Date
        /// </summary>
        /// <param name="dateAsString">String to convert</param>
        /// <returns>DateTime? of parameter or Null Date</returns>
        public static DateTime? ToDateFromStringIso8601Format(this string dateAsString)
        {
            // Despite the name, only the compact "yyyyMMdd" form is accepted; for example
            // "20240131" parses and "2024-01-31" returns the null date.
            return String.IsNullOrEmpty(dateAsString) ? UtcDateTime.Null : ParseToDate(dateAsString, "yyyyMMdd");
        }

        private static DateTime? ParseToDate(string dateToParse, string format)
        {
            DateTime date;

            // The parsed date is taken as UTC, so the result is midnight UTC of that day whatever
            // the machine's offset.
            if (DateTime.TryParseExact(dateToParse, format, null, DateTimeStyles.AssumeUniversal, out date))
            {
                return date.ToUniversalTime();
            }

            return UtcDateTime.Null;
        }
    }
}
