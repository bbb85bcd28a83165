/*
 * Checks the text-to-speech synthesizer against the live speech service, using the key from the
 * app settings. These tests therefore need network access and a valid key.
 */
using System.Configuration;
using System.Net.Http;
using System.Text;
using Infrastructure.Core.SharedDomain.Voice;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class TextToSpeechSynthesizerTests
    {
        private static byte[] Speak(string text)
        {
            var response = new TextToSpeechSynthesizer(ConfigurationManager.AppSettings["SpeechKey"]).Execute(text);
            Assert.True(response.IsSuccessStatusCode);
            return response.Content.ReadAsByteArrayAsync().Result;
        }

        [Fact]
        public void TheResponseIsTheWaveOfTheTextsAudio()
        {
            var shortAudio = Speak("Hola");
            var longAudio = Speak("Hola, su vehículo está listo para recoger en el taller");

            Assert.Equal("RIFF", Encoding.ASCII.GetString(shortAudio, 0, 4));
            Assert.Equal("WAVE", Encoding.ASCII.GetString(shortAudio, 8, 4));
            // The longer sentence must produce more than twice as many bytes, which shows that the
            // audio depends on the text rather than being a fixed clip.
            Assert.True(longAudio.Length > 2 * shortAudio.Length);
        }

        [Fact]
        public void AWrongKeyGetsNoToken()
        {
            // With a bad key, Execute is expected to throw instead of returning an unsuccessful
            // response.
            Assert.Throws<HttpRequestException>(() => new TextToSpeechSynthesizer("wrong-key").Execute("Hola"));
        }
    }
}
