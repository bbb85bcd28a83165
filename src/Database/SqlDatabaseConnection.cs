/*
 * Wraps a SqlConnection so that failures to open or close surface as DatabaseException, while the
 * raw connection stays exposed for commands and adapters.
 */
using System;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class SqlDatabaseConnection : IDatabaseConnection, IDisposable
    {
        private SqlConnection mySqlConnection;

        public SqlDatabaseConnection(string connectionString)
        {
            this.mySqlConnection = new SqlConnection(connectionString);
        }

        public void Open()
        {
            try
            {
                mySqlConnection.Open();
            }
            catch (System.Exception e)
            {
                // An empty command is built only to carry the connection into the exception.
                var typedCommand = new SqlCommand("", mySqlConnection);
                throw new DatabaseException("Error opening database connection.", e, typedCommand);
            }
        }

        /// <summary>
        /// Close converts only SqlException, and other exception types pass through unchanged,
        /// whereas Open wraps every exception.
        /// </summary>
        public void Close()
        {
            try
            {
                mySqlConnection.Close();
            }
            catch (SqlException e)
            {
                var typedCommand = new SqlCommand("", mySqlConnection);
                throw new DatabaseException("Error closing database connection.", e, typedCommand);
            }
        }

        public SqlConnection SqlConnection
        {
            get { return mySqlConnection; }
        }

        public void Dispose()
        {
            mySqlConnection.Dispose();
        }
    }
}
