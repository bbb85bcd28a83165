/*
 * Voice gender choices. Female is first and zero, so it is the default.
 */
namespace Infrastructure.Core.SharedDomain.Voice.SpeechApi
{
    public enum Gender
    {
        Female,
        Male
    }
}
