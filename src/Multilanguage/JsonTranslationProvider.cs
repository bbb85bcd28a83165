/*
 * Translates keys from per-culture JSON files, falling back to en-US when a key is missing. Each
 * culture's file is read on first use and cached for the life of the instance under one lock. A
 * missing file falls back to the English file, and a file that cannot be read or parsed is logged
 * and cached as an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Infrastructure.Core.Logging;
using Insights = Infrastructure.Core.Logging.Insights;
using Newtonsoft.Json;

namespace Infrastructure.Core.Multilanguage
{
    public class JsonTranslationProvider : TranslationProvider
    {
        private readonly string path;
        private readonly IDictionary<CultureInfo, IDictionary<string, string>> loadedLanguages = new Dictionary<CultureInfo, IDictionary<string, string>>();
        private static readonly CultureInfo DefaultCulture = new CultureInfo("en-US");

        public JsonTranslationProvider(string path)
        {
            this.path = path;
        }

        private string Translate(string key, CultureInfo language)
        {
            var languageDictionary = DictionaryForCulture(language);
            if (languageDictionary.ContainsKey(key))
                return languageDictionary[key];
            if (DefaultLanguageDictionary().ContainsKey(key))
                return DefaultLanguageDictionary()[key];
            // A key missing from both the requested and the en-US dictionary gives null.
            return null;
        }

        public string Translate(string key, CultureInfo language, params object[] args)
        {
            var value = Translate(key, language);
            // Formatting applies only when there are arguments and a value was found; otherwise
            // the text is returned as stored.
            return args.Any() && value != null
                ? string.Format(value, args)
                : value;
        }

        public IDictionary<string, string> DictionaryForCulture(CultureInfo language)
        {
            lock (loadedLanguages)
            {
                if (!loadedLanguages.ContainsKey(language))
                {
                    loadedLanguages[language] = LoadLanguageFromFile(language);
                }

                return loadedLanguages[language];
            }
        }

        private IDictionary<string, string> DefaultLanguageDictionary()
        {
            return DictionaryForCulture(DefaultCulture);
        }

        private IDictionary<string, string> LoadLanguageFromFile(CultureInfo language)
        {
            // Only the language goes into the name: path "C:\lang\app" with de-DE gives
            // "C:\lang\app_de.json", so de-DE and de-AT share one file.
            var file = path + "_" + GetCultureString(language) + ".json";
            if (!File.Exists(file))
            {
                file = path + "_" + GetCultureString(DefaultCulture) + ".json";
            }

            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    string json = reader.ReadToEnd();
                    // The file must hold one flat JSON object that maps string keys to string
                    // values.
                    return JsonConvert.DeserializeObject<IDictionary<string, string>>(json);
                }
            }
            catch (Exception e)
            {
                Insights.Tracker.Exception(e);
                // DictionaryForCulture caches this empty dictionary, so the file is not read again
                // for that culture on this instance.
                return new Dictionary<string, string>();
            }
        }

        private static String GetCultureString(CultureInfo language)
        {
            // A culture whose Name is shorter than two characters, such as the invariant culture,
            // makes Substring throw, and this happens before the try block.
            return language.Name.Substring(0, 2);
        }
    }
}
