/*
 * Maps a submitter name, ignoring case, to a new event submitter. "exceptionless" is configured
 * from settings before it is returned, "console" needs no setup, and any other name gives null.
 */
namespace Infrastructure.Core.Logging
{
    public static class SubmitterFactory
    {
        public static EventSubmitter Create(string submitterName)
        {
            switch (submitterName.ToLower())
            {
                case "exceptionless":
                    var exceptionLessSubmitter = new ExceptionLessEventSubmitter();

                    exceptionLessSubmitter.ReadFromConfig();

                    return exceptionLessSubmitter;

                case "console":
                    return new ConsoleEventSubmitter();

                default:
                    return null;
            }
        }
    }
}
