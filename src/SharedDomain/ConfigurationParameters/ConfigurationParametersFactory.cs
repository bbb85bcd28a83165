/*
 * Creates GetParameter instances that read configuration values either from the enterprise
 * database selected by number or from a connection the caller already has. The first path builds
 * an enterprise connector and provider and then delegates to the second.
 */
using Infrastructure.Core.Database;
using Infrastructure.Core.SharedDomain.ConfigurationParameters.Repositories;

namespace Infrastructure.Core.SharedDomain.ConfigurationParameters
{
    public class ConfigurationParametersFactory
    {
        /// <summary>
        /// Virtual so callers can substitute their own factory, for example in tests.
        /// </summary>
        public virtual GetParameter GetParameter(short velvotraId)
        {
            var connectionProvider = GetConnectionProvider(velvotraId);
            return GetParameter(connectionProvider);
        }

        public virtual GetParameter GetParameter(ConnectionProvider connectionProvider)
        {
            var configurationParametersRepositorySql = new ConfigurationParametersRepositorySql(connectionProvider);
            return new GetParameter(configurationParametersRepositorySql);
        }

        /// <summary>
        /// The short identifier is widened to int here and narrowed back for the connector, so the
        /// value arrives unchanged.
        /// </summary>
        private static ConnectionProvider GetConnectionProvider(int velvotraId)
        {
            var databaseConnectorEnterprise =
                new DatabaseConnectorEnterprise((short)velvotraId);
            return new ConnectionProvider(databaseConnectorEnterprise);
        }
    }
}
