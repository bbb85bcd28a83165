/*
 * Maps an integer id to a SQL Server connection for that enterprise's own database. On the first
 * lookup, one stored procedure call on the global database loads every id with its server and
 * database name. Each pair is put into a copy of the global connection string, so enterprise
 * connections keep its credentials and other settings. The map is held in a static field shared by
 * all instances, built once under a lock and only read afterwards.
 */
using System.Collections.Generic;
using System.Data;
using Infrastructure.Core.Database.Parameters;

namespace Infrastructure.Core.Database
{
    public class EnterpriseConnectionFactory : IDatabaseConnectionFactory
    {
        private readonly string myGlobalDatabaseConnectionString;
        /// <summary>
        /// Shared across instances and volatile, so a thread that sees it non-null at the unlocked
        /// check also sees the fully built dictionary.
        /// </summary>
        private static volatile Dictionary<int, string> myEnterpriseCatalogCache;
        private string myEnterpriseConnStringPattern = string.Empty;
        private string myGlobalDatabase;
        private static readonly object initSyncRoot = new object();
        private string myGlobalServer;

        public EnterpriseConnectionFactory(string globalDatabaseConnString)
        {
            myGlobalDatabaseConnectionString = globalDatabaseConnString;
        }

        /// <summary>
        /// Only a boxed int passes the type test; null, or a short or long, throws.
        /// </summary>
        public IDatabaseConnection GetConnection(object creationParams = null)
        {
            if (!(creationParams is int))
                throw new System.ArgumentException("Invalid value. Expected type is int.", "creationParams");

            return ResolveConnectionByEnterpriseId((int) creationParams);
        }

        private IDatabaseConnection ResolveConnectionByEnterpriseId(int enterpriseId)
        {
            // Double-checked initialization: the outer test skips the lock once the map is loaded,
            // and the inner test stops a thread that waited on the lock from loading it again. If
            // loading throws, the field stays null and the next call tries again.
            if (myEnterpriseCatalogCache == null)
                lock (initSyncRoot)
                {
                    if (myEnterpriseCatalogCache == null)
                    {
                        myEnterpriseCatalogCache = RetrieveEnterprisesInformation();
                    }
                }

            var connectionString = "";
            if (!myEnterpriseCatalogCache.TryGetValue(enterpriseId, out connectionString))
                throw new System.ArgumentException("Identifier not found. Cannot resolve a connection. Specify a valid id.");
            return new SqlDatabaseConnection(connectionString);
        }

        private Dictionary<int, string> RetrieveEnterprisesInformation()
        {
            Dictionary<int, string> result = new Dictionary<int, string>();
            SqlDatabaseConnection globalConnection = new SqlDatabaseConnection(myGlobalDatabaseConnectionString);
            RetrieveEnterpriseConnStringPattern(globalConnection);
            using (QueryCommand querycommand = new QueryCommand("gen.SP_GetEnterpriseConnection", CommandType.StoredProcedure))
            {
                // A null @LicenseId is sent, which needs isNullable: true because SetValue rejects
                // null otherwise.
                querycommand.Add(new IntParameter("@LicenseId", null, isNullable: true));
                using (DatabaseResult dbResult = querycommand.Execute(globalConnection, 0))
                {
                    // If the call is not Ok or has no rows, the empty dictionary is still returned
                    // and cached, so every id then gets the not-found exception.
                    if (dbResult.DatabaseResultType == eDatabaseResultType.Ok)
                        if (dbResult.HasRows(0))
                            FillCache(result, dbResult.ResultSet);
                }
            }
            return result;
        }

        private void RetrieveEnterpriseConnStringPattern(SqlDatabaseConnection conn)
        {
            myGlobalDatabase = conn.SqlConnection.Database;
            myGlobalServer = conn.SqlConnection.DataSource;

            // Only the server and database keys are set, and braces elsewhere, such as in the
            // password, are doubled so that formatting keeps them as they are.
            myEnterpriseConnStringPattern = new System.Data.SqlClient.SqlConnectionStringBuilder(myGlobalDatabaseConnectionString.Replace("{", "{{").Replace("}", "}}")) { DataSource = "{0}", InitialCatalog = "{1}" }.ConnectionString;
        }

        private void FillCache(Dictionary<int, string> result, DataSet resultSet)
        {
            foreach (DataRow row in resultSet.Tables[0].Rows)
            {
                var licenseId = System.Convert.ToInt16(row["LicenseId"]);
                
                var serverName = System.Convert.ToString(row["ServerName"]);
                var databaseName = System.Convert.ToString(row["DataBaseName"]);

                // Example: a row with ServerName "srv2" and DataBaseName "Ent7" gives the global
                // string with Data Source=srv2 and Initial Catalog=Ent7; a repeated id overwrites
                // the earlier row.
                result[licenseId] = string.Format(myEnterpriseConnStringPattern, serverName, databaseName); 

            }
        }
    }
}
