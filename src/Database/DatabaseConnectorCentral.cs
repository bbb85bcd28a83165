using System.Configuration;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    /// <summary>
    /// Connects to the central database, by default through the connection string named
    /// "CentralDatabase" in the config.
    /// </summary>
    public class DatabaseConnectorCentral : DatabaseConnector
    {
        private const string CentralDatabaseConnectionStringName = "CentralDatabase";
        private readonly SqlConnectionStringBuilder connectionStringBuilder;

        public DatabaseConnectorCentral()
            : this(ConfigurationManager.ConnectionStrings[CentralDatabaseConnectionStringName].ConnectionString)
        {
        }

        public DatabaseConnectorCentral(string connectionString)
        {
            connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
        }

        public string ConnectionString
        {
            get { return connectionStringBuilder.ConnectionString; }
        }

        /// <summary>
        /// Points the connection at another server, keeping the database and login.
        /// </summary>
        public void OverrideDataSource(string server)
        {
            connectionStringBuilder.DataSource = server;
        }

        /// <summary>
        /// Returns an open connection that the caller must dispose.
        /// </summary>
        public SqlConnection EstablishConnection()
        {
            var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
