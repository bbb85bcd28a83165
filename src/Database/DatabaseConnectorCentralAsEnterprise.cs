/*
 * Opens a connection to the database that the central database itself describes under EmpresaId 0.
 * EstablishConnection first reads that row's name, user and password columns through a short-lived
 * central connection, then builds connection data and opens a new connection from it.
 * GetCentralAsEnterpriseConnectionData is virtual, so subclasses can change where the host comes
 * from while keeping this order.
 */
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Infrastructure.Core.Database
{
    /// <summary>
    /// AbstractDatabaseConnector for CentralAsEnterprise using database Connection String
    /// </summary>
    public class DatabaseConnectorCentralAsEnterprise : DatabaseConnector
    {
        /// <summary>
        /// Supplies the connection to the central database that is used only to read the EmpresaId
        /// 0 row.
        /// </summary>
        private readonly DatabaseConnectorCentral centralConnector = new DatabaseConnectorCentral();

        /// <summary>
        ///  Load parameter from central database from database dbo.Gen_Empresas where EmpresaId = 0
        /// </summary>
        /// <returns></returns>
        public SqlConnection EstablishConnection()
        {
            // The central lookup finishes before the enterprise connection is built, because the
            // enterprise connection data comes from that lookup.
            return ConnectionToEnterprise(GetConnectionDataFromCentralDatabase());
        }

        /// <summary>
        /// Call by method EstablishConnection
        /// </summary>
        /// <returns></returns>
        private EnterpriseConnectionData GetConnectionDataFromCentralDatabase()
        {
            // The using block disposes the central connection as soon as the row has been read, so
            // only the enterprise connection outlives this call.
            using (SqlConnection connectionToCentral = centralConnector.EstablishConnection())
            {
                return GetCentralAsEnterpriseConnectionData(connectionToCentral);
            }
        }

        /// <summary>
        /// Address is loaded from EmpresaId = 0
        /// </summary>
        /// <param name="connectionToCentral"></param>
        /// <returns></returns>
        protected virtual EnterpriseConnectionData GetCentralAsEnterpriseConnectionData(SqlConnection connectionToCentral)
        {
            // Dapper returns dynamic rows; FirstOrDefault keeps only the first, so any further
            // rows with EmpresaId 0 are ignored.
            dynamic centralAsEnterpriseParams = connectionToCentral.Query("select BD_Nombre, BD_Usuario, BD_Passwd from"
                                                                          + "	dbo.Gen_Empresas where (EmpresaId = 0)").FirstOrDefault();

            // No matching row yields null, which is turned into a DatabaseException instead of
            // failing later on a missing member.
            if (centralAsEnterpriseParams == null)
            {
                throw new DatabaseException("Central database does not contain EmpresaId=0, wrong data in dbo.Get_Empresas");
            }

            // The host is the central connection's DataSource, so the enterprise database is
            // reached on the same server as the central one.
            EnterpriseConnectionData enterpriseConnectionData = new EnterpriseConnectionData(
                host: connectionToCentral.DataSource,
                user: centralAsEnterpriseParams.BD_Usuario,
                name: centralAsEnterpriseParams.BD_Nombre,
                passwd: centralAsEnterpriseParams.BD_Passwd
                                                               );

            return enterpriseConnectionData;
        }


        /// <summary>
        /// Establish connection to Enterprise
        /// </summary>
        /// <param name="enterpriseConnectionData"></param>
        /// <returns></returns>
        private static SqlConnection ConnectionToEnterprise(EnterpriseConnectionData enterpriseConnectionData)
        {
            string connectionString = enterpriseConnectionData.ConnectionString();

            SqlConnection enterpriseConnection = new SqlConnection(connectionString);
            // The connection is returned already open, and the caller owns it and must dispose it.
            enterpriseConnection.Open();
            return enterpriseConnection;
        }
        
        
    }

}
