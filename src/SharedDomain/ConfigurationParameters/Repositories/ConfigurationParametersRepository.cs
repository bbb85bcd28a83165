/*
 * Reads a configuration parameter by id, typed as whatever the caller requests.
 */
namespace Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories
{
    public interface ConfigurationParametersRepository
    {
        T GetParameterValue<T>(GenParameterId parameterId);
    }
}
