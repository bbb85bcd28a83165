/*
 * Opens a SQL Server connection from the connection string given at construction, with no lookup
 * or caching. Each EstablishConnection call creates and opens a new connection, which the caller
 * must dispose.
 */
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class DatabaseConnectorFromConnectionString : DatabaseConnector
    {
        private readonly string connectionString;

        public DatabaseConnectorFromConnectionString(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public SqlConnection EstablishConnection()
        {
            SqlConnection connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
