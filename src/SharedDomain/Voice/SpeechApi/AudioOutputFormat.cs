/*
 * Audio output formats. The first member, Raw8Khz8BitMonoMULaw, is the enum's default value.
 */
namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    public enum AudioOutputFormat
    {
        Raw8Khz8BitMonoMULaw,
        Raw16Khz16BitMonoPcm,
        Riff8Khz8BitMonoMULaw,
        Riff16Khz16BitMonoPcm
    }
}
