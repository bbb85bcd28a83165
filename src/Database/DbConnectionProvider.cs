/*
 * Builds a connection for a license id through a cls_WS_Connection and returns that object's
 * Connection.
 */
using System.Data.SqlClient;
using WS_Common_Management;

namespace Infrastructure.Core.Database
{
    public static class DbConnectionProvider
    {
        public static SqlConnection GetDbConnection(short licenseId)
        {
            var connectionWs = new cls_WS_Connection();
            connectionWs.EstablishConnection(licenseId, "");
            return connectionWs.Connection;
        }
    }
}
