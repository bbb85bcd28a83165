using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure.Core.Database;
using Infrastructure.Core.Database.SalesNetwork;

namespace Infrastructure.Core.Monitoring
{
    /// <summary>
    /// Service that:
    ///     
    /// Retrieves sales networks from the sales network file.
    /// Checks connection with the database of each network company.
    /// </summary>
    public class SalesNetworkHealthCheck : HealthCheck
    {
        private readonly string salesNetworkFile;
        public string Name { get; private set;}

        public SalesNetworkHealthCheck(string salesNetworkFile, string name = "")
        {
            this.salesNetworkFile = salesNetworkFile;
            Name = name;
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        /// <summary>
        /// Stops at the first unreachable company, so later companies are not checked in that run.
        /// </summary>
        public void Execute()
        {
            var salesNetworks = TryReadSalesNetworks();
            // Both sales and service companies of every network are checked.
            foreach (var companiesDto in salesNetworks)
            {
                companiesDto.Sales.ForEach(company =>
                {
                    var connectionProvider = GetConnectionProviderFrom(company);
                    CheckConnectionTo(connectionProvider, company);
                });
                companiesDto.Services.ForEach(company =>
                {
                    var connectionProvider = GetConnectionProviderFrom(company);
                    CheckConnectionTo(connectionProvider, company);
                });
            }
        }

        /// <summary>
        /// Any failure opening or reading the file is reported as DbConnectionFailed, with the file
        /// path attached.
        /// </summary>
        private List<SalesNetworkCompaniesDto> TryReadSalesNetworks()
        {
            try
            {
                var salesNetworkRepositoryXml = new SalesNetworkRepositoryXml(new StreamReader(salesNetworkFile));
                return salesNetworkRepositoryXml.FindAll();
            }
            catch (Exception e)
            {
                // The inner exception is kept as the cause when there is one, such as the XML
                // error inside a serializer failure; else the failure itself.
                var exception = new HealthStatusException(HealthStatus.DbConnectionFailed, e.InnerException ?? e);
                exception.AddData("File", salesNetworkFile);
                throw exception;
            }
        }

        private static void CheckConnectionTo(ConnectionProvider connectionProvider, CompanyDto company)
        {
            try
            {
                connectionProvider.EstablishConnection();
                connectionProvider.Close();
            }
            catch (Exception e)
            {
                // The company code identifies which database failed; the connection is opened and
                // closed just to prove it is reachable.
                var exception = new HealthStatusException(HealthStatus.CompanyDatabaseFromSalesNetworkUnreachable, e.InnerException ?? e);
                exception.AddData("Company", company.Code);
                throw exception;
            }
        }

        private static ConnectionProvider GetConnectionProviderFrom(CompanyDto company)
        {
            // Each company's connection string points to the central database used to reach that
            // company's own database by VelvotraId.
            var centralDatabase = new DatabaseConnectorCentral(company.ConnectionString);
            return new ConnectionProvider(new DatabaseConnectorEnterpriseUsingPublicAddress(company.VelvotraId, centralDatabase));
        }
    }
}
