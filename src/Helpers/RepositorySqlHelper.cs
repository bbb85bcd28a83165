using System.Text.RegularExpressions;

namespace Infrastructure.Core.Helpers
{
    public static class RepositorySqlHelper
    {
        /// <summary>
        /// Builds a LIKE pattern: accents are removed, each vowel becomes a bracket set of its
        /// accented forms, and spaces become %; example "José" gives "J[oóòöôOÓÒÖÔ]s[eéèëêEÉÈËÊ]".
        /// </summary>
        public static string ReplaceVocalsWithVocalsPattern(string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return string.Empty;
            
            var returnString = RemoveAccentsWithRegEx(filter);
            returnString = ReplaceVocalsWithoutAccentsWithVocalsPattern(returnString);

            // Spaces are replaced only after the vowels, so the % signs are never expanded.
            returnString = returnString.Replace(" ", "%");
            return returnString;
        }

        private static string RemoveAccentsWithRegEx(string inputString)
        {
            // Inside brackets the '|' is a literal character, so every pipe in the input also
            // becomes a vowel.
            var regexEaccents = new Regex("[á|à|ä|â|Á|À|Ä|Â]", RegexOptions.Compiled);
            var regexAEaccents = new Regex("[é|è|ë|ê|É|È|Ë|Ê]", RegexOptions.Compiled);
            var regexIaccents = new Regex("[í|ì|ï|î|Í|Ì|Ï|Î]", RegexOptions.Compiled);
            var regexOaccents = new Regex("[ó|ò|ö|ô|Ó|Ò|Ö|Ô]", RegexOptions.Compiled);
            var regexUaccents = new Regex("[ú|ù|ü|û|Ú|Ù|Ü|Û]", RegexOptions.Compiled);
            inputString = regexEaccents.Replace(inputString, "a");
            inputString = regexAEaccents.Replace(inputString, "e");
            inputString = regexIaccents.Replace(inputString, "i");
            inputString = regexOaccents.Replace(inputString, "o");
            inputString = regexUaccents.Replace(inputString, "u");
            return inputString;
        }

        private static string ReplaceVocalsWithoutAccentsWithVocalsPattern(string filterString)
        {
            // Uppercase plain vowels are not expanded.
            filterString = filterString.Replace("a", "[aáàäâAÁÀÄÂ]");
            filterString = filterString.Replace("e", "[eéèëêEÉÈËÊ]");
            filterString = filterString.Replace("i", "[iíìïîIÍÌÏÎ]");
            filterString = filterString.Replace("o", "[oóòöôOÓÒÖÔ]");
            filterString = filterString.Replace("u", "[uúùüûUÚÙÜÛ]");
            return filterString;
        }
    }
}
