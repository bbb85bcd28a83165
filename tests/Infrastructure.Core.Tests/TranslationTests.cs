/*
 * Tests the JSON-backed translation service, the converter that serializes filtered texts, and the
 * culture id resolver. Each test gets fresh Spanish and English files in its own temporary folder.
 * Bye exists only in English and SharedDomain.Ok only in Spanish, so each lookup shows which file
 * answered.
 */
using System;
using System.Globalization;
using System.IO;
using Infrastructure.Core.Multilanguage;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class TranslationTests : IDisposable
    {
        /// <summary>
        /// This is a file-name prefix, not a directory: the culture files are written as path plus
        /// _es.json and so on, inside a unique folder.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "texts");

        public TranslationTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + "_es.json", @"{ ""Hello"": ""Hola {0}"", ""Orders.Title"": ""Pedidos"", ""SharedDomain.Ok"": ""Vale"" }");
            File.WriteAllText(path + "_en.json", @"{ ""Hello"": ""Hello {0}"", ""Bye"": ""Bye"", ""Orders.Title"": ""Orders"" }");
        }

        public void Dispose()
        {
            // xUnit disposes each test's instance, so removing the whole folder here keeps the
            // tests independent of one another.
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void JsonTranslationsFallBackToEnglishThenToTheMarkedKey()
        {
            var spanish = FileTranslationServiceFactory.CreateJson("es-ES", path);

            Assert.Equal("Hola Ana", spanish.Translate("Hello", "Ana"));
            Assert.Equal("Bye", spanish.Translate("Bye"));
            // A key found in neither file comes back wrapped in exclamation marks.
            Assert.Equal("!Missing!", spanish.Translate("Missing"));
        }

        [Fact]
        public void AMissingKeyWithArgumentsIsMarked()
        {
            Assert.Equal("!Missing!", FileTranslationServiceFactory.CreateJson("es-ES", path).Translate("Missing", "x"));
        }

        [Fact]
        public void ACultureWithoutFileReadsTheEnglishFile()
        {
            Assert.Equal("Hello Jean", FileTranslationServiceFactory.CreateJson("fr-FR", path).Translate("Hello", "Jean"));
        }

        [Fact]
        public void AnUnreadableFileGivesNoTexts()
        {
            File.WriteAllText(path + "_de.json", "{ not json");

            Assert.Equal("Bye", FileTranslationServiceFactory.CreateJson("de-DE", path).Translate("Bye"));
            // The German file is invalid JSON, so the provider yields an empty dictionary instead
            // of throwing, and lookups fall back to English.
            Assert.Empty(new JsonTranslationProvider(path).DictionaryForCulture(new CultureInfo("de-DE")));
        }

        [Fact]
        public void ConverterWritesTheFilteredAndSharedTexts()
        {
            var service = FileTranslationServiceFactory.CreateJson("es-ES", path);

            var json = new TranslationsToJsonConverter(service, "Orders.").Convert();

            // Only Orders.Title passes the Orders. filter, yet SharedDomain.Ok is written too,
            // while Hello is left out.
            Assert.Equal(@"{""Orders.Title"":""Pedidos"",""SharedDomain.Ok"":""Vale""}", json);
        }

        [Fact]
        public void OverlappingFiltersGiveEachTextOnce()
        {
            var service = FileTranslationServiceFactory.CreateJson("es-ES", path);

            var texts = service.GetTranslationsDictionary("Orders.", "Orders.T", "Shared");

            // Orders.Title matches both Orders. and Orders.T, but it must appear only once.
            Assert.Equal(new[] { "Orders.Title", "SharedDomain.Ok" }, texts.Keys);
        }

        [Theory]
        [InlineData("es-ES", 1)]
        [InlineData("en-GB", 2)]
        [InlineData("fr-CA", 4)]
        [InlineData("it-IT", 1)]
        public void CultureIdsFallBackByLanguageThenToSpanish(string culture, int id)
        {
            // it-IT has no id of its own and resolves to 1, the same id as es-ES.
            Assert.Equal(id, CultureIdResolver.Resolve(new CultureInfo(culture)));
        }

        [Fact]
        public void UnknownCultureIdsNameSpanish()
        {
            Assert.Equal("de-DE", CultureIdResolver.GetCultureName(3));
            Assert.Equal("es-ES", CultureIdResolver.GetCultureName(99));
        }
    }
}
