/*
 * Maps cultures to numeric language ids and back, using es-ES as the fallback in both directions.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Infrastructure.Core.Multilanguage
{
    public static class CultureIdResolver
    {
        private static readonly Dictionary<string, int> CultureIds = new Dictionary<string, int>
        {
            {"es-ES", 1},
            {"en-US", 2},
            {"en-GB", 2},
            {"de-DE", 3},
            {"fr-FR", 4},
            {"pt-PT", 5}
        };

        private const string DefaultCulture = "es-ES";

        public static int Resolve(CultureInfo culture)
        {
            // An unlisted culture takes the id of the first entry that shares its language: en-AU
            // matches an "en" entry and gives 2, while it-IT matches none and gives es-ES's 1.
            if (!CultureIds.ContainsKey(culture.Name))
            {
                return CultureIds
                    .Any(x => x.Key.StartsWith(culture.TwoLetterISOLanguageName))
                        ? CultureIds.First(x => x.Key.StartsWith(culture.TwoLetterISOLanguageName)).Value
                        : CultureIds[DefaultCulture];
            }

            return CultureIds[culture.Name];
        }

        public static string GetCultureName(int languageId)
        {
            // An unknown id finds a default pair whose Key is null, so es-ES is returned; id 2
            // returns one of the two English names.
            return CultureIds.FirstOrDefault(x => x.Value == languageId).Key ?? DefaultCulture;
        }
    }
}
