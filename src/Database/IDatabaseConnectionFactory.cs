/*
 * Creates database connections; each implementation decides what the optional argument means.
 */
namespace Infrastructure.Core.Database
{
    public interface IDatabaseConnectionFactory
    {
        IDatabaseConnection GetConnection(object creationParams = null);
    }
}
