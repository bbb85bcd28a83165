/*
 * Fluent builder for a speech synthesis request: the setters change voice gender, name and locale
 * and return the same instance for chaining. Build fetches an access token and packs everything
 * into a Synthesize request. The defaults are a female Spanish (Spain) voice and 16 kHz 16-bit
 * mono PCM RIFF output.
 */
using System;
using System.Configuration;

namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    public class SynthesizeBuilder
    {
        /// <summary>
        /// Read once per process from app settings, falling back to a built-in URI when the key is
        /// absent.
        /// </summary>
        private static readonly string RequestUri = ConfigurationManager.AppSettings["SpeechApi:SynthesizeUri"] ?? "https://speech.platform.bing.com/synthesize";

        private readonly string authKey;

        private Gender voiceGender = Gender.Female;

        private string locale = "es-ES";
        private string voiceName = "Microsoft Server Speech Text to Speech Voice (es-ES, Laura, Apollo)";

        public SynthesizeBuilder(string authKey)
        {
            this.authKey = authKey;
        }

        /// <summary>
        /// Gender and voice name are set independently, so switching the gender leaves the default
        /// female voice name unchanged.
        /// </summary>
        public SynthesizeBuilder WithMaleVoice()
        {
            voiceGender = Gender.Male;
            return this;
        }

        public SynthesizeBuilder WithFemaleVoice()
        {
            voiceGender = Gender.Female;
            return this;
        }

        public SynthesizeBuilder WithVoiceName(string voiceName)
        {
            this.voiceName = voiceName;
            return this;
        }

        public SynthesizeBuilder WithLocale(string locale)
        {
            this.locale = locale;
            return this;
        }

        private static string GetSpeechApiAccessToken(string authKey)
        {
            var authentication = new Authentication(authKey);
           
            return authentication.GetAccessToken();
        }

        public Synthesize Build(string text)
        {
            // Each Build call requests a new token, which is sent with a Bearer prefix.
            var token = GetSpeechApiAccessToken(authKey);
            return new Synthesize(new Synthesize.InputOptions()
            {
                RequestUri = new Uri(RequestUri),
                Text = text,
                VoiceType = voiceGender,
                Locale = locale,
                VoiceName = voiceName,
                OutputFormat = AudioOutputFormat.Riff16Khz16BitMonoPcm,
                AuthorizationToken = "Bearer " + token
            });
        }
    }
}
