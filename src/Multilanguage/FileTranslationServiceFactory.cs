/*
 * Creates a TranslationService for the given culture name, backed by a JsonTranslationProvider
 * that reads files named from path plus a two-letter language suffix, such as lang/app_es.json.
 */
namespace Infrastructure.Core.Multilanguage
{
    public static class FileTranslationServiceFactory
    {
        public static TranslationService CreateJson(string cultureName, string path)
        {
            return GetJsonTranslationService(cultureName, path);
        }

        private static TranslationService GetJsonTranslationService(string cultureName, string path)
        {
            JsonTranslationProvider translationProvider = new JsonTranslationProvider(path);
            return new TranslationService(translationProvider, cultureName);
        }
    }
}
