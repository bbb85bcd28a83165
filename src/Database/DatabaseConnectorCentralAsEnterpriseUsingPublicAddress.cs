/*
 * Reads the same EmpresaId 0 row from the central database, but takes the host from its
 * PublicIPAddress column instead of the central connection's DataSource. Only the lookup step is
 * overridden, so the base class still opens and returns the resulting connection.
 */
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Infrastructure.Core.Database
{
    /// <summary>
    /// AbstractDatabaseConnector for CentralAsEnterprise using the public address stored in the central database
    /// </summary>
    public class DatabaseConnectorCentralAsEnterpriseUsingPublicAddress : DatabaseConnectorCentralAsEnterprise
    {
        /// <summary>
        /// Address is loaded from EmpresaId = 0
        /// </summary>
        /// <param name="connectionToCentral"></param>
        /// <returns></returns>
        override protected EnterpriseConnectionData GetCentralAsEnterpriseConnectionData(SqlConnection connectionToCentral)
        {
            // PublicIPAddress is added to the selected columns because it replaces the central
            // connection's DataSource as the host.
            dynamic centralAsEnterpriseParams = connectionToCentral.Query("select PublicIPAddress, BD_Nombre, BD_Usuario, BD_Passwd from"
                                                                          + "	dbo.Gen_Empresas where (EmpresaId = 0)").FirstOrDefault();

            // As in the base class, a missing row gives null and raises DatabaseException.
            if (centralAsEnterpriseParams == null)
            {
                throw new DatabaseException("Central database does not contain EmpresaId=0, wrong data in dbo.Get_Empresas");
            }

            // Only the host differs from the base class; user, name and password come from the
            // same columns.
            EnterpriseConnectionData enterpriseConnectionData = new EnterpriseConnectionData(
                host: centralAsEnterpriseParams.PublicIPAddress,
                user: centralAsEnterpriseParams.BD_Usuario,
                name: centralAsEnterpriseParams.BD_Nombre,
                passwd: centralAsEnterpriseParams.BD_Passwd
                                                               );

            return enterpriseConnectionData;
        }
    }

}
