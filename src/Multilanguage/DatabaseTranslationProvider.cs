/*
 * Translates keys by looking them up in per-culture dictionaries read from the gen.Localization
 * table, falling back to es-ES when a key is missing. Each culture's rows are loaded on first use
 * and cached for the life of the instance. The language id used in the query comes from
 * CultureIdResolver.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Multilanguage
{
    public class DatabaseTranslationProvider : TranslationProvider
    {
        private readonly ConnectionProvider conn;
        private readonly IDictionary<CultureInfo, IDictionary<string, string>> loadedLanguages = new Dictionary<CultureInfo, IDictionary<string, string>>();
        private static readonly CultureInfo DefaultCulture = new CultureInfo("es-ES");

        public DatabaseTranslationProvider(ConnectionProvider connection)
        {
            conn = connection;
        }

        private string Translate(string key, CultureInfo language)
        {
            var languageDictionary = DictionaryForCulture(language);
            if (languageDictionary.ContainsKey(key))
                return languageDictionary[key];
            if (DefaultLanguageDictionary().ContainsKey(key))
                return DefaultLanguageDictionary()[key];
            // A key missing from both the requested and the es-ES dictionary gives null.
            return null;
        }

        public string Translate(string key, CultureInfo language, params object[] args)
        {
            var value = Translate(key, language);
            // Formatting happens only when there are arguments and a value was found: "{0} items"
            // with 3 gives "3 items", and without arguments any braces stay as written.
            return args.Any() && value != null
                ? string.Format(value, args)
                : value;
        }

        public IDictionary<string, string> DictionaryForCulture(CultureInfo language)
        {
            lock (loadedLanguages)
            {
                // The database is queried while the lock is held, so lookups for other cultures
                // wait for the load; a culture with no rows caches an empty dictionary.
                if (!loadedLanguages.ContainsKey(language))
                {
                    loadedLanguages[language] = LoadLanguageFromDatabase(language);
                }

                return loadedLanguages[language];
            }
        }

        private IDictionary<string, string> DefaultLanguageDictionary()
        {
            return DictionaryForCulture(DefaultCulture);
        }

        private IDictionary<string, string> LoadLanguageFromDatabase(CultureInfo language)
        {
            return conn.Query<dynamic>(@"SELECT locKey,value
                               FROM gen.Localization AS loc
                               WHERE loc.languageId = @language",
                                       new { language = CultureIdResolver.Resolve(language) })
                       .ToDictionary(k => k.locKey as string, v => v.value as string);
        }
    }
}
