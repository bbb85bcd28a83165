/*
 * Severity of a log event; ExceptionLessEventSubmitter sends its name as the level text.
 */
namespace Infrastructure.Core.Logging
{
    public enum VelvotraLogEventLevel
    {
        Info,
        Error,
        Exception
    }
}
