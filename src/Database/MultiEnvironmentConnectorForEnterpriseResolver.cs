/*
 * Finds which database server hosts a company by reading BD_Servidor from Gen_Empresas for its
 * VelvotraId over the central connection. It then pairs the id and the server in a
 * DatabaseConnectorEnterprise.
 */
using System;

namespace Infrastructure.Core.Database
{
    public class MultiEnvironmentConnectorForEnterpriseResolver
    {
        private readonly ConnectionProvider centralConnection;

        public MultiEnvironmentConnectorForEnterpriseResolver(ConnectionProvider centralConnection)
        {
            this.centralConnection = centralConnection;
        }
    
        public DatabaseConnectorEnterprise Resolve(short velvotraId)
        {
            string serverDns = centralConnection.QueryScalar<string>("SELECT BD_Servidor FROM Gen_Empresas WHERE VelvotraId = @VelvotraId", new { VelvotraId = velvotraId });
            // A missing row and an empty server name both end here, as a NullReferenceException
            // whose message carries the VelvotraId.
            if (string.IsNullOrEmpty(serverDns))
            {
                throw new NullReferenceException(string.Format("Company with VelvotraId = {0} not found in Gen_Empresas or BD_Servidor is empty", velvotraId));
            }
            return new DatabaseConnectorEnterprise(velvotraId, serverDns);
        }
    }
}
