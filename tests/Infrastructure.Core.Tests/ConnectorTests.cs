/*
 * Checks that each DatabaseConnector lands on the expected catalog, by opening its connection and
 * reading its Database name. Companies are registered per licence, some on an unreachable server.
 * A connection then succeeds only when the connector picks the right server: the one it was given,
 * the public address or an override.
 */
using System;
using Infrastructure.Core.Database;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class ConnectorTests
    {
        private static string DatabaseOf(DatabaseConnector connector)
        {
            // Disposes the connection once its catalog name is read.
            using (var connection = connector.EstablishConnection())
            {
                return connection.Database;
            }
        }

        [Fact]
        public void CentralConnectorReadsTheConfigOrTakesAConnectionString()
        {
            Assert.Equal(TestDatabase.Central, DatabaseOf(new DatabaseConnectorCentral()));

            // This connection string points at an unreachable server. OverrideDataSource replaces
            // that server before connecting, so the connection succeeds.
            var elsewhere = new DatabaseConnectorCentral(TestDatabase.CentralConnectionString.Replace(TestDatabase.Server, TestDatabase.Unreachable));
            elsewhere.OverrideDataSource(TestDatabase.Server);
            Assert.Equal(TestDatabase.Central, DatabaseOf(elsewhere));
        }

        [Fact]
        public void EnterpriseConnectorsFindTheCompanyDatabaseByLicence()
        {
            TestDatabase.AddCompany(101, "Company101");
            // Company 102 can be reached only through its public address, so only the
            // public-address connector finds it.
            TestDatabase.AddCompany(102, "Company102", server: TestDatabase.Unreachable, publicAddress: TestDatabase.Server);

            Assert.Equal("Company101", DatabaseOf(new DatabaseConnectorEnterprise(101)));
            Assert.Equal("Company101", DatabaseOf(new DatabaseConnectorEnterprise(101, TestDatabase.Server)));
            Assert.Equal("Company102", DatabaseOf(new DatabaseConnectorEnterpriseUsingPublicAddress(102, new DatabaseConnectorCentral())));
            // DbConnectionProvider resolves the same licence to the same catalog.
            Assert.Equal("Company101", DbConnectionProvider.GetDbConnection(101).Database);
        }

        [Fact]
        public void AnUnknownLicenceCannotConnect()
        {
            // An unknown licence fails with a DatabaseException whose message contains the licence
            // number.
            var error = Assert.Throws<DatabaseException>(() => new DatabaseConnectorEnterprise(9999).EstablishConnection());

            Assert.Contains("9999", error.Message);
            Assert.Throws<NullReferenceException>(() => new MultiEnvironmentConnectorForEnterpriseResolver(TestDatabase.Provider()).Resolve(9999));
        }

        [Fact]
        public void TheResolverConnectsThroughTheCompanysServer()
        {
            TestDatabase.AddCompany(103, "Company103");

            // The resolver reads the company's server through the given provider and returns a
            // connector bound to it.
            var connector = new MultiEnvironmentConnectorForEnterpriseResolver(TestDatabase.Provider()).Resolve(103);

            Assert.Equal("Company103", DatabaseOf(connector));
        }

        [Fact]
        public void CentralAsEnterpriseUsesTheReservedRecord()
        {
            // The company record with empresaId 0 is the one both central-as-enterprise connectors
            // open.
            TestDatabase.AddCompany(100, "CentralCompany", publicAddress: TestDatabase.Server, empresaId: 0);

            Assert.Equal("CentralCompany", DatabaseOf(new DatabaseConnectorCentralAsEnterprise()));
            Assert.Equal("CentralCompany", DatabaseOf(new DatabaseConnectorCentralAsEnterpriseUsingPublicAddress()));
        }
    }
}
