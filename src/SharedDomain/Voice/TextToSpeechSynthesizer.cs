/*
 * Turns text into speech by building a synthesis request with the stored key and returning the
 * service's HTTP response, with no cancellation.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Infrastructure.Core.Logging.Insights;
using Infrastructure.Core.SharedDomain.Voice.SpeechApi;

namespace Infrastructure.Core.SharedDomain.Voice
{
    public class TextToSpeechSynthesizer
    {
        private readonly string authKey;

        public TextToSpeechSynthesizer(string authKey)
        {
            this.authKey = authKey;
        }

        /// <summary>
        /// Each call creates a new builder and therefore fetches a new access token.
        /// </summary>
        public HttpResponseMessage Execute(string text)
        {
            var synthesize = new SynthesizeBuilder(authKey)
                .Build(text);
            
            return synthesize.Speak(CancellationToken.None);
        }

        private static void ErrorHandler(object sender, GenericEventArgs<Exception> e)
        {
            Tracker.Error("Unable to complete the TTS request: [{0}]", e.ToString());
        }

        /// <summary>
        /// Plays the stream synchronously, blocking the caller until playback ends, and then
        /// disposes the stream.
        /// </summary>
        private static void PlayAudio(object sender, GenericEventArgs<Stream> args)
        {
            System.Media.SoundPlayer player = new System.Media.SoundPlayer(args.EventData);
            player.PlaySync();
            args.EventData.Dispose();
        }
    }
}
