/*
 * Builds a TranslationService whose texts are read from the database of the licence given by
 * number, fixed to the requested culture. One overload relies on the connector's own way of
 * reaching the central database, the other supplies its connection string; both then share the
 * same assembly of a ConnectionProvider wrapped in a DatabaseTranslationProvider.
 */
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Multilanguage
{
    public static class VelvotraTranslationServiceFactory
    {
        public static TranslationService Create(int licenseId, string cultureName)
        {
            var databaseConnector = new DatabaseConnectorEnterprise((short)licenseId);
            var connection = new ConnectionProvider(databaseConnector);

            return GetTranslationService(cultureName, connection);
        }

        public static TranslationService Create(int licenseId, string cultureName, string connectionString)
        {
            // The central connector built from this string is handed to the enterprise connector,
            // which the first overload creates without it.
            var central = new DatabaseConnectorCentral(connectionString);
            var databaseConnector = new DatabaseConnectorEnterprise((short)licenseId, central);
            var connection = new ConnectionProvider(databaseConnector);
            return GetTranslationService(cultureName, connection);
        }

        private static TranslationService GetTranslationService(string cultureName, ConnectionProvider connection)
        {
            var databaseTranslationProvider = new DatabaseTranslationProvider(connection);
            return new TranslationService(databaseTranslationProvider, cultureName);
        }
    }
}
