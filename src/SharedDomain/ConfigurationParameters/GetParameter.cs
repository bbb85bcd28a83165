/*
 * Exposes reading one typed configuration parameter as a single operation, delegating entirely to
 * the repository it was given.
 */
using Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories;

namespace Infrastructure.Core.SharedDomain.ConfigurationParameters
{
    public class GetParameter
    {
        private readonly ConfigurationParametersRepository configurationParametersRepository;

        public GetParameter(ConfigurationParametersRepository configurationParametersRepository)
        {
            this.configurationParametersRepository = configurationParametersRepository;
        }

        public virtual T Execute<T>(GenParameterId parameterId)
        {
            return configurationParametersRepository.GetParameterValue<T>(parameterId);
        }
    }
}
