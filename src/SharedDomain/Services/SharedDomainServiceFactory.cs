/*
 * Builds services by hand on top of SQL repositories, creating a fresh ConnectionProvider over a
 * database connector on every call. The authenticator uses DatabaseConnectorCentralAsEnterprise.
 * The other services use DatabaseConnectorEnterprise keyed by a license or enterprise id, and one
 * overload also passes it a DatabaseConnectorCentral built from an explicit connection string.
 * Nothing is cached, so each call returns a new object graph.
 */
using Infrastructure.Core.Database;
using Infrastructure.Core.SharedDomain.AccessControl.Repositories;
using Infrastructure.Core.SharedDomain.ReleaseDocumentation.Repositories;
using Infrastructure.Core.SharedDomain.ReleaseDocumentation.Services;
using Infrastructure.Core.SharedDomain.UserRights;
using Infrastructure.Core.SharedDomain.UserRights.Repositories;
using Infrastructure.Core.SharedDomain.WebServiceConfiguration;
using Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories;

namespace Infrastructure.Core.SharedDomain.Services
{
    public static class SharedDomainServiceFactory
    {
        public static AuthenticatorService Authenticator()
        {
            
            var connectionProvider = new ConnectionProvider(new DatabaseConnectorCentralAsEnterprise());
            return new AuthenticatorService(new AuthenticatorRepositorySql(connectionProvider));
        }

        public static WebServiceConfigurationService CreateWebServiceConfigurationService(short licenseId)
        {
            ConnectionProvider connectionProvider = new ConnectionProvider( new DatabaseConnectorEnterprise(licenseId));
            return new WebServiceConfigurationService( new WebServiceConfigurationRepositorySql(connectionProvider));
        }

        /// <summary>
        /// Works like the overload above, except that the enterprise connector receives a
        /// DatabaseConnectorCentral built from the given connection string.
        /// </summary>
        public static WebServiceConfigurationService CreateWebServiceConfigurationService(short licenseId, string connectionString)
        {
            var centralConnector = new DatabaseConnectorCentral(connectionString);
            ConnectionProvider connectionProvider = new ConnectionProvider(new DatabaseConnectorEnterprise(licenseId, centralConnector));
            return new WebServiceConfigurationService(new WebServiceConfigurationRepositorySql(connectionProvider));
        }

        /// <summary>
        /// Release documentation and user rights both go through GetConnectionProvider, so both use
        /// the enterprise connector for the given id.
        /// </summary>
        public static IReleaseDocumentationService CreateReleaseDocumentationService(int velvotraId)
        {
            var connectionProvider = GetConnectionProvider(velvotraId);

            return new ReleaseDocumentationService(new ReleaseDocumentationRepositorySql(connectionProvider));
        }

        public static UserRightsService CreateUserRightsService(int velvotraId)
        {
            var connectionProvider = GetConnectionProvider(velvotraId);

            return new UserRightsService(new UserRightsRepositorySql(connectionProvider));
        }

        /// <summary>
        /// Narrows the int id to short; in an unchecked context, ids above 32767 wrap around, so
        /// 32768 becomes -32768.
        /// </summary>
        private static ConnectionProvider GetConnectionProvider(int velvotraId)
        {
            return new ConnectionProvider(new DatabaseConnectorEnterprise((short) velvotraId));
        }
    }

}
