/*
 * Turns a search filter into a SQL LIKE pattern that matches vowels with or without accents and
 * treats spaces as wildcards.
 */
using System.Text.RegularExpressions;

namespace Infrastructure.Core.Helpers
{
    public static class RepositorySqlHelper
    {
        /// <summary>
        /// Example: "café con" becomes "cafe con", then each plain vowel becomes a bracket class
        /// and the space becomes %, giving "c[aáàäâAÁÀÄÂ]f[eéèëêEÉÈËÊ]%c[oóòöôOÓÒÖÔ]n". Null or
        /// empty input gives an empty string.
        /// </summary>
        public static string ReplaceVocalsWithVocalsPattern(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return string.Empty;
            
            var returnString = RemoveAccentsWithRegEx(filter);
            returnString = ReplaceVocalsWithoutAccentsWithVocalsPattern(returnString);

            returnString = returnString.Replace(" ", "%");
            return returnString;
        }

        private static string RemoveAccentsWithRegEx(string inputString)
        {
            // Accented vowels of either case become the plain lowercase vowel, so the next step
            // can expand each of them from a single letter.
            var regexAaccents = new Regex("[áàäâÁÀÄÂ]", RegexOptions.Compiled);
            var regexEaccents = new Regex("[éèëêÉÈËÊ]", RegexOptions.Compiled);
            var regexIaccents = new Regex("[íìïîÍÌÏÎ]", RegexOptions.Compiled);
            var regexOaccents = new Regex("[óòöôÓÒÖÔ]", RegexOptions.Compiled);
            var regexUaccents = new Regex("[úùüûÚÙÜÛ]", RegexOptions.Compiled);
            inputString = regexAaccents.Replace(inputString, "a");
            inputString = regexEaccents.Replace(inputString, "e");
            inputString = regexIaccents.Replace(inputString, "i");
            inputString = regexOaccents.Replace(inputString, "o");
            inputString = regexUaccents.Replace(inputString, "u");
            return inputString;
        }

        private static string ReplaceVocalsWithoutAccentsWithVocalsPattern(string filterString)
        {
            // Only plain lowercase vowels are expanded; no bracket holds another plain lowercase
            // vowel, so later replacements leave earlier brackets untouched.
            filterString = filterString.Replace("a", "[aáàäâAÁÀÄÂ]");
            filterString = filterString.Replace("e", "[eéèëêEÉÈËÊ]");
            filterString = filterString.Replace("i", "[iíìïîIÍÌÏÎ]");
            filterString = filterString.Replace("o", "[oóòöôOÓÒÖÔ]");
            filterString = filterString.Replace("u", "[uúùüûUÚÙÜÛ]");
            return filterString;
        }
    }
}
