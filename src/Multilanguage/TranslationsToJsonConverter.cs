/*
 * Turns the translations selected by a fixed set of key prefixes into a JSON object mapping each
 * key to its text.
 */
using Newtonsoft.Json;

namespace Infrastructure.Core.Multilanguage
{
    public class TranslationsToJsonConverter
    {
        private readonly string[] filterPattern;

        private readonly TranslationService translationService;

        public TranslationsToJsonConverter(TranslationService translationService, params string[] filterPattern)
        {
            this.translationService = translationService;
            this.filterPattern = filterPattern;
        }

        public string Convert()
        {
            // The prefixes given at construction are reused on every call, while the culture is
            // whatever the service resolves at that moment.
            return JsonConvert.SerializeObject(translationService.GetTranslationsDictionary(filterPattern));
        }
    }
}
