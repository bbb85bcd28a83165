/*
 * Opens SQL Server connections to a per-licence database whose host, name, user and password are
 * looked up in a central database. EstablishConnection gets the licence's connection data from
 * CachedConnectionData, which queries the central server through the central connector only when
 * its key is not yet in a process-wide static dictionary, then opens a new connection from that
 * data. The central query is a virtual method, so subclasses can choose the host column while
 * sharing the cache and the connection logic. The caller owns the returned open connection and
 * must dispose it.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace Infrastructure.Core.Database
{
    public class DatabaseConnectorEnterprise : DatabaseConnector
    {
        /// <summary>
        /// Shared by every instance and subclass in the process, keyed by connector type, central
        /// database and licence id, so a lookup is reused only by connectors of the same address
        /// variant on the same central server. Read and written under a lock.
        /// </summary>
        private static readonly IDictionary<string, EnterpriseConnectionData> CacheConnectionData = new Dictionary<string, EnterpriseConnectionData>();
        
        private readonly DatabaseConnectorCentral centralConnector;
        private readonly short licenseId;
        
        public DatabaseConnectorEnterprise(short licenseId) : 
            this(licenseId, new DatabaseConnectorCentral())
        {
        }

        /// <summary>
        /// Builds the default central connector through the chained constructor and only then
        /// redirects its data source, so the override is in place before any lookup runs.
        /// </summary>
        public DatabaseConnectorEnterprise(short licenseId, string centralDatabaseServer) : 
            this(licenseId)
        {
            centralConnector.OverrideDataSource(centralDatabaseServer);
        }

        public DatabaseConnectorEnterprise(short licenseId, DatabaseConnectorCentral centralConnector)
        {
            this.licenseId = licenseId;
            this.centralConnector = centralConnector;
        }

        public SqlConnection EstablishConnection()
        {
            return ConnectionToEnterprise(CachedConnectionData());
        }

        private EnterpriseConnectionData CachedConnectionData()
        {
            // For licence 7 the key is
            // "Infrastructure.Core.Database.DatabaseConnectorEnterprise|<central connection
            // string>|7". GetType gives the runtime type, so a subclass with a different query
            // gets its own entry.
            var key = GetType().FullName + "|" + centralConnector.ConnectionString + "|" + licenseId;
            // The lock is held during the central query, so concurrent first lookups wait on each
            // other. A failed lookup throws before the assignment, so nothing is stored and the
            // next call queries again.
            lock (CacheConnectionData)
            {
                if (!CacheConnectionData.ContainsKey(key))
                {
                    CacheConnectionData[key] = GetConnectionDataFromDatabase();
                }

                return CacheConnectionData[key];
            }
        }

        private EnterpriseConnectionData GetConnectionDataFromDatabase()
        {
            // The central connection is disposed as soon as the query returns, and only the
            // extracted data outlives it.
            using (var connectionToCentral = centralConnector.EstablishConnection())
            {
                return GetEnterpriseConnectionData(connectionToCentral, licenseId);
            }
        }

        protected virtual EnterpriseConnectionData GetEnterpriseConnectionData(SqlConnection connectionToCentral, short licenseId)
        {
            // Reads the first row for the licence id, with a 60-second timeout. There is no ORDER
            // BY, so if several rows match, the server's row order decides which one is used.
            var databaseStoringEnterpriseData = connectionToCentral.Query("select BD_Servidor, BD_Nombre, BD_Usuario, BD_Passwd from" +
                                                                          "   dbo.GEN_Empresas where" +
                                                                          "  VelvotraId = @VelvotraId",
                new { VelvotraId = licenseId }, commandTimeout: 60, commandType: CommandType.Text).FirstOrDefault();
            // No matching row becomes a DatabaseException instead of a null connection string.
            if (databaseStoringEnterpriseData == null)
            {
                throw new DatabaseException("cannot connect with database using license id:  " + licenseId);
            }

            return new EnterpriseConnectionData(host: databaseStoringEnterpriseData.BD_Servidor,
                user: databaseStoringEnterpriseData.BD_Usuario, name: databaseStoringEnterpriseData.BD_Nombre,
                passwd: databaseStoringEnterpriseData.BD_Passwd);
        }

        private static SqlConnection ConnectionToEnterprise(EnterpriseConnectionData enterpriseConnectionData)
        {
            SqlConnection connection = new SqlConnection(enterpriseConnectionData.ConnectionString());
            // Open throws if the server cannot be reached, so a returned connection is always
            // open.
            connection.Open();
            return connection;
        }
    }
}
