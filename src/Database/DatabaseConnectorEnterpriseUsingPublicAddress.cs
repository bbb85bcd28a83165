/*
 * Connects to a licence's database through the public IP address stored for it in the central
 * database, in place of the server column, while the database name, user and password come from
 * the same row. Only the central query is overridden, so caching and opening the connection still
 * come from the base class. The cache key includes the runtime type name, so these entries stay
 * apart from the base connector's entries for the same licence and central server.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Infrastructure.Core.Database
{
    public class DatabaseConnectorEnterpriseUsingPublicAddress : DatabaseConnectorEnterprise
    {
        public DatabaseConnectorEnterpriseUsingPublicAddress(short licenseId)
            : base(licenseId)
        {
        }

        public DatabaseConnectorEnterpriseUsingPublicAddress(short licenseId, DatabaseConnectorCentral centralConnector)
            : base(licenseId, centralConnector)
        {
        }

        protected override EnterpriseConnectionData GetEnterpriseConnectionData(SqlConnection connectionToCentral, short licenseId)
        {
            // Uses the same licence filter, 60-second timeout, first-row choice and missing-row
            // exception as the base query. Only the selected host column differs.
            var databaseStoringEnterpriseData = connectionToCentral.Query("select" +
                                                                          " PublicIPAddress," +
                                                                          " BD_Nombre, BD_Usuario, BD_Passwd " +
                                                                          "from" +
                                                                          "   dbo.GEN_Empresas " +
                                                                          "where" +
                                                                          "  VelvotraId = @VelvotraId",
                new { VelvotraId = licenseId }, commandTimeout: 60, commandType: CommandType.Text).FirstOrDefault();
            if (databaseStoringEnterpriseData == null)
            {
                throw new DatabaseException("cannot connect with database using license id:  " + licenseId);
            }

            // The PublicIPAddress value becomes the host of the connection string.
            return new EnterpriseConnectionData(host: databaseStoringEnterpriseData.PublicIPAddress,
                user: databaseStoringEnterpriseData.BD_Usuario, name: databaseStoringEnterpriseData.BD_Nombre,
                passwd: databaseStoringEnterpriseData.BD_Passwd);
        }
    }
}
