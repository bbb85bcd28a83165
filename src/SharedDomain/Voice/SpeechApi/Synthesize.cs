/*
 * Turns InputOptions into one HTTP POST. Ssml builds the speak document, OutputFormatName picks
 * the header value for the audio format, and Speak sends both with the token, blocking until the
 * whole response body has arrived.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    /// <summary>
    /// One synthesis request: the text is sent as SSML and the service answers with its audio.
    /// </summary>
    public class Synthesize
    {
        /// <summary>
        /// AuthorizationToken is sent in the Authorization header exactly as given, without
        /// validation and with no scheme prefix added.
        /// </summary>
        public class InputOptions
        {
            public Uri RequestUri { get; set; }
            public string Text { get; set; }
            public Gender VoiceType { get; set; }
            public string Locale { get; set; }
            public string VoiceName { get; set; }
            public AudioOutputFormat OutputFormat { get; set; }
            public string AuthorizationToken { get; set; }
        }

        private readonly InputOptions inputOptions;

        public Synthesize(InputOptions inputOptions)
        {
            this.inputOptions = inputOptions;
        }

        /// <summary>
        /// Posts the text and returns the service's response, its body already read.
        /// </summary>
        public HttpResponseMessage Speak(CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, inputOptions.RequestUri)
            {
                Content = new StringContent(Ssml(), Encoding.UTF8, "application/ssml+xml")
            };
            request.Headers.TryAddWithoutValidation("Authorization", inputOptions.AuthorizationToken);
            request.Headers.Add("X-Microsoft-OutputFormat", OutputFormatName(inputOptions.OutputFormat));

            // Blocks on Result, so a cancellation or network failure surfaces as an
            // AggregateException; a non-success status is returned, not thrown.
            return new HttpClient().SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).Result;
        }

        private string Ssml()
        {
            // lang and gender are placed in the XML namespace, so they are written as xml:lang and
            // xml:gender.
            XNamespace xml = XNamespace.Xml;
            // The text goes in as element content, so characters such as < and & are escaped
            // rather than read as markup.
            var voice = new XElement("voice",
                new XAttribute(xml + "lang", inputOptions.Locale),
                new XAttribute(xml + "gender", inputOptions.VoiceType.ToString()),
                new XAttribute("name", inputOptions.VoiceName),
                inputOptions.Text);
            // DisableFormatting keeps the document on one line, for example <speak version="1.0"
            // xml:lang="en-US"><voice xml:lang="en-US" ...>text</voice></speak>.
            return new XElement("speak", new XAttribute("version", "1.0"), new XAttribute(xml + "lang", inputOptions.Locale), voice)
                .ToString(SaveOptions.DisableFormatting);
        }

        private static string OutputFormatName(AudioOutputFormat outputFormat)
        {
            switch (outputFormat)
            {
                case AudioOutputFormat.Raw8Khz8BitMonoMULaw:
                    return "raw-8khz-8bit-mono-mulaw";
                case AudioOutputFormat.Raw16Khz16BitMonoPcm:
                    return "raw-16khz-16bit-mono-pcm";
                case AudioOutputFormat.Riff8Khz8BitMonoMULaw:
                    return "riff-8khz-8bit-mono-mulaw";
                // Any format not listed above, including undefined values, falls back to 16 kHz
                // 16-bit mono RIFF PCM.
                default:
                    return "riff-16khz-16bit-mono-pcm";
            }
        }
    }
}
