/*
 * Resolves translation keys for one culture through a TranslationProvider, marking missing keys
 * visibly instead of failing, and exports filtered sets of entries. The culture is fixed at
 * construction or, when none is given, taken from the calling thread each time it is needed. Both
 * Translate and GetTranslationsDictionary ask the provider with that culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Infrastructure.Core.Multilanguage
{
    public class TranslationService
    {
        private const string SharedDomainPattern = "SharedDomain";

        private readonly TranslationProvider translationProvider;

        private readonly string cultureName;

        /// <summary>
        /// Evaluated on every access, so a service built without a culture name follows later
        /// changes to the thread's UI culture; a name such as "es" becomes a specific culture such
        /// as es-ES.
        /// </summary>
        private CultureInfo CurrentLanguage
        {
            get
            {
                return String.IsNullOrEmpty(cultureName)
                    ? Thread.CurrentThread.CurrentUICulture
                    : CultureInfo.CreateSpecificCulture(cultureName);
            }
        }

        public TranslationService(TranslationProvider provider)
        {
            translationProvider = provider;
        }

        public TranslationService(TranslationProvider provider, string cultureName)
        {
            translationProvider = provider;
            this.cultureName = cultureName;
        }

        public virtual string Translate(string key, params object[] args)
        {
            var value = translationProvider.Translate(key, CurrentLanguage, args);
            // A null result means the provider has no text for the key, not that the text is
            // empty.
            if (value == null)
            {
                return DefaultValueWhenHasNotBeenSent(key, args);
            }

            return value;
        }

        private static string DefaultValueWhenHasNotBeenSent(string key)
        {
            return string.Format("!{0}!", key);
        }

        private static string DefaultValueWhenHasNotBeenSent(string key, params object[] args)
        {
            // The key is wrapped in exclamation marks first and then formatted, so key "Total {0}"
            // with argument 5 yields "!Total 5!".
            return string.Format(DefaultValueWhenHasNotBeenSent(key), args);
        }

        /// <summary>
        /// Returns the entries whose keys start with any of the given prefixes, plus every
        /// SharedDomain entry; a key matched by several prefixes appears once.
        /// </summary>
        public Dictionary<string, string> GetTranslationsDictionary(params string[] filterPatterns)
        {
            var translations = translationProvider.DictionaryForCulture(CurrentLanguage);

            var dic = new Dictionary<string, string>();

            foreach (var filterPattern in filterPatterns)
            {
                // Union compares whole key/value pairs, so an entry matched by two prefixes
                // collapses to one; with no prefixes the loop does nothing and only SharedDomain
                // entries are returned.
                dic =
                    dic.Union(translations.Where(x => x.Key.StartsWith(filterPattern)))
                        .ToDictionary(x => x.Key, x => x.Value);
            }
            return
                dic.Union(translations.Where(x => x.Key.StartsWith(SharedDomainPattern)))
                    .ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
