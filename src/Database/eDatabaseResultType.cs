/*
 * Outcome kinds a database result can report: success, handled error, or exception.
 */
namespace Infrastructure.Core.Database
{
    public enum eDatabaseResultType
    {
        Ok,
        HandledError,
        Exception,
    }
}
