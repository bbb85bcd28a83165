using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading.Tasks;
using Dapper;
using Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.Database
{
    /// <summary>
    /// Keeps one SQL connection and one transaction per logical call flow, so every call made
    /// between EstablishConnection and Close shares them; with no open connection each call opens
    /// and disposes its own.
    /// </summary>
    public class ConnectionProvider
    {
        private const string ConnectionCallContextKey = "conn";
        private const string TransactionCallContextKey = "tx";
        /// <summary>
        /// Part of every call-context key, so two providers in the same flow never see each other's
        /// connection or transaction.
        /// </summary>
        private Guid ObjectUniqueId = Guid.NewGuid();
        public const string KeyForLoggingSqlSentence = "SqlCommand";
        public const string KeyForLoggingStoredProcedureName = "StoredProcedureName";
        public const string KeyForLoggingTableName = "TableName";
        public const string KeyForLoggingRowsCount = "RowsCount";
        public const string KeyForLoggingSqlParams = "CommandParams";
        
        public const string KeyForBulkCopyColumnMapping = "ColumnMapping";
        public const string KeyForBulkCopyBatchSize = "BatchSize"; 

        public const string KeyForLoggingSqlConnection = "Connection";
        private readonly DatabaseConnector connector;
        private readonly int? defaultCommandTimeout;

        /// <summary>
        /// Stored in the logical call context, so the value follows async continuations and is
        /// copied into child tasks and threads started from this flow.
        /// </summary>
        public SqlConnection CurrentConnection
        {
            // Null when EstablishConnection has not been called in this flow, or after Close.
            get { return (SqlConnection) CallContext.LogicalGetData(ConnectionCallContextKey + ObjectUniqueId.ToString()); }
            set { CallContext.LogicalSetData(ConnectionCallContextKey + ObjectUniqueId.ToString(), value); }
        }

        private SqlTransaction CurrentTransaction
        {
            get { return (SqlTransaction) CallContext.LogicalGetData(TransactionCallContextKey + ObjectUniqueId.ToString()); }
            set { CallContext.LogicalSetData(TransactionCallContextKey + ObjectUniqueId.ToString(), value);}
        }

        public ConnectionProvider(DatabaseConnector connector, int? defaultCommandTimeout = null)
        {
            this.connector = connector;
            this.defaultCommandTimeout = defaultCommandTimeout;
        }

        public bool IsOpen()
        {
            return CurrentConnection != null;
        }

        public bool IsClosed()
        {
            return !IsOpen();
        }

        /// <summary>
        /// Does nothing when this flow already holds a connection, so nested callers reuse the
        /// outer one.
        /// </summary>
        public void EstablishConnection()
        {
            if (IsOpen()) return;

            CurrentConnection = connector.EstablishConnection();
        }

        /// <summary>
        /// Does nothing without an open transaction; clearing it afterwards lets the next
        /// GetTransaction begin a fresh one.
        /// </summary>
        public void Rollback()
        {
            if (CurrentTransaction == null) return;
            
            CurrentTransaction.Rollback();
            CurrentTransaction = null;
        }

        /// <summary>
        /// Internal, so only code in this assembly can commit the shared transaction; does nothing
        /// if none was begun.
        /// </summary>
        internal void Commit()
        {
            if (CurrentTransaction == null) return;
            
            CurrentTransaction.Commit();
            CurrentTransaction = null;
        }

        /// <summary>
        /// Commits or rollbacks any open transactions and closes the connection
        /// </summary>
        public void Close()
        {
            // Closes and forgets the connection; the stored transaction is only dropped here,
            // neither committed nor rolled back by this code.
            if (IsClosed()) return;

            CurrentConnection.Close();
            CurrentConnection = null;
            CurrentTransaction = null;
        }

        /// <summary>
        /// Executes a standard Query using Dapper
        /// </summary>
        /// <typeparam name="T">The dto object type to return</typeparam>
        /// <param name="sql">The query to run</param>
        /// <param name="param">the query parameters</param>
        /// <param name="commandTimeout">optional command timeout</param>
        /// <returns>
        /// Returns a list of dto objects
        /// </returns>
        public IEnumerable<T> Query<T>(string sql, object param = null, int? commandTimeout = null)
        {
            try
            {
                // A timeout given by the caller wins over the constructor default; both may be
                // null, and Dapper then uses its own default.
                commandTimeout = commandTimeout ?? defaultCommandTimeout;

                if (IsOpen())
                {
                    // Runs inside the shared transaction, which GetTransaction begins on first
                    // use, so even reads open a transaction.
                    return SqlMapper.Query<T>(CurrentConnection, sql, param, GetTransaction(), true, commandTimeout);
                }

                // Buffered query, so the rows are read before the temporary connection is
                // disposed.
                using (
                    SqlConnection connection = connector.EstablishConnection())
                {
                    return SqlMapper.Query<T>(connection, sql, param, null, true, commandTimeout);
                 }
            }
            catch (Exception ex)
            {
                // The connection string is read only when logging runs, and CurrentConnection is
                // null on the temporary-connection path, so the getter's fallback text is logged
                // there.
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Executes a standard Query using Dapper
        /// </summary>
        /// <param name="sql">The query to run</param>
        /// <param name="param">the query parameters</param>
        /// <param name="commandTimeout">optional command timeout</param>
        public IEnumerable<object> Query(string sql, object param = null, int? commandTimeout = null)
        {
            return Query<object>(sql, param, commandTimeout);
        }

        /// <summary>
        /// Executes a standard Query using Dapper
        /// </summary>
        /// <typeparam name="T">The dto object type to return</typeparam>
        /// <param name="sql">The query to run</param>
        /// <param name="param">the query parameters</param>
        /// <param name="commandTimeout">optional command timeout</param>
        /// <returns>
        /// Returns a list of dto objects
        /// </returns>
        public async Task<IEnumerable<T>> QueryAsync<T>(string sql, object param = null, int? commandTimeout = null)
        {
            try
            {
                commandTimeout = commandTimeout ?? defaultCommandTimeout;

                if (IsOpen())
                {
                    // Awaited inside the try, so async failures are logged as well.
                    return await SqlMapper.QueryAsync<T>(CurrentConnection, sql, param, GetTransaction(), commandTimeout);
                }

                using (
                    SqlConnection connection = connector.EstablishConnection())
                {
                    // Awaited before the using block ends, so the connection stays open until the
                    // query finishes.
                    return await SqlMapper.QueryAsync<T>(connection, sql, param, null, commandTimeout);
                }
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Executes a Dapper Execute command
        /// </summary>
        /// <param name="sql">The query to run</param>
        /// <param name="param">the query parameters</param>
        /// <returns>
        /// returns number of affected rows
        /// </returns>
        public virtual int Execute(string sql, object param = null)
        {
            try
            {
                if (IsOpen())
                {
                    // Uses only the constructor default timeout; this method has no timeout
                    // parameter.
                    return SqlMapper.Execute(CurrentConnection, sql, param, GetTransaction(), defaultCommandTimeout);
                }

                using (SqlConnection connection = connector.EstablishConnection())
                {
                    return SqlMapper.Execute(connection, sql, param, commandTimeout: defaultCommandTimeout);
                }
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }
        
        /// <summary>
        /// Executes a stored procedure. Uses Dapper, the stored proc should assume it is within a 
        /// transaction.
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure</param>
        /// <param name="param">Object properties are used to fill dp params that the stored proc expects.</param>
        /// <param name="commandTimeOut">timeout in seconds. default is 60</param>
        /// <returns>int - The number of affected rows</returns>
        public int ExecuteStoredProcedure(string storedProcedureName, object param = null, int commandTimeOut = 60)
        {
            try
            {
                if (IsOpen())
                {
                    return SqlMapper.Execute(CurrentConnection, storedProcedureName, param, GetTransaction(), commandTimeOut, CommandType.StoredProcedure);
                }

                using (SqlConnection connection = connector.EstablishConnection())
                {
                    return SqlMapper.Execute(connection, storedProcedureName, param, commandTimeout: commandTimeOut, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception ex)
            {
                LogStoredProcedureException(storedProcedureName, param, ex);
                throw;
            }
        }

        /// <summary>
        /// Executes a stored procedure and returns a dataset. The out parameters will be in subsequent tables
        /// </summary>
        /// <param name="storedProcedureName">Name of the stored procedure</param>
        /// <param name="sqlParameters">the sql parameters that the stored procedure expects</param>
        /// <param name="dataTableMappings">allows to assign the fetched table with custom name</param>
        /// <returns>the dataset containing the result of the stored procedure</returns>
        public DataSet ExecuteStoredProcedureAsQuery(string storedProcedureName, SqlParameter[] sqlParameters = null, DataTableMapping[] dataTableMappings =null)
        {
            try
            {
                if (IsOpen())
                {
                    // The command is bound to the shared transaction by CreateCommand.
                    var command = CreateCommand();
                    return ExecuteStoredProcedureInCommand(storedProcedureName, command, sqlParameters, dataTableMappings);
                }

                using (SqlConnection connection = connector.EstablishConnection())
                {
                    // The command has no transaction and keeps the provider's default timeout
                    // unapplied.
                    var command = connection.CreateCommand();
                    return ExecuteStoredProcedureInCommand(storedProcedureName, command, sqlParameters, dataTableMappings);
                }
            }
            catch (Exception ex)
            {
                // Logged without the connection string, unlike plain SQL failures.
                LogStoredProcedureException(storedProcedureName, sqlParameters, ex);
                throw;
            }
        }

        /// <summary>
        /// Executes a query calling QueryMultiple in Dapper. 
        /// Use this if you have multiple result sets
        /// </summary>
        /// <param name="sql">The query to run</param>
        /// <param name="param">the query parameters</param>
        /// <returns>
        /// returns Dapper GridReader, you can call Read() multiple times on the GridReader to retrieve the result sets.
        /// </returns>
        public SqlMapper.GridReader QueryMultiple(string sql, object param =null)
        {
            try
            {
                if (IsOpen())
                {
                    // The GridReader is returned unread; the caller must read and dispose it while
                    // the connection stays open.
                    return SqlMapper.QueryMultiple(CurrentConnection, sql, param, GetTransaction());
                }

                // Without an established connection the grid gets a connection of its own, handed
                // to Dapper closed so that Dapper opens it and closes it when the grid is disposed.
                var connection = connector.EstablishConnection();
                connection.Close();
                return SqlMapper.QueryMultiple(connection, sql, param);
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }        

        /// <summary>
        /// Executes a query which returns a single value.
        /// </summary>
        /// <typeparam name="T">The type of the returned value</typeparam>
        /// <param name="sql">The query to run</param>
        /// <param name="param">the query parameters</param>
        /// <returns>The value</returns>
        public T QueryScalar<T>(string sql, object param = null)
        {
            try
            {
                if (IsOpen())
                {
                    return SqlMapper.ExecuteScalar<T>(CurrentConnection, sql, param, GetTransaction());
                }

                using (SqlConnection connection = connector.EstablishConnection())
                {
                    return SqlMapper.ExecuteScalar<T>(connection, sql, param);
                }
            }
            catch (Exception ex)
            {
                LogSqlException(sql, param, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Inserts a collection of data rows into a new table. All columns in dataRow collection must
        /// be matching to the target table.
        /// </summary>
        /// <param name="tableName">the target table name</param>
        /// <param name="rows">the data to insert</param>
        public void SqlBulkCopy(string tableName, IEnumerable<DataRow> rows)
        {
            try
            {
                if (IsOpen())
                {
                    // Joins the shared transaction, so the inserted rows are committed or rolled
                    // back with it.
                    using (var bulkCopy = new SqlBulkCopy(CurrentConnection, SqlBulkCopyOptions.Default, GetTransaction()))
                    {
                        BulkCopy(tableName, rows, bulkCopy);
                    }
                }
            
                else
                {
                    using (SqlConnection connection = connector.EstablishConnection())
                    {
                        // No external transaction; SqlBulkCopyOptions.Default copies outside any
                        // transaction on this connection.
                        using (var bulkCopy = new SqlBulkCopy(connection))
                        {
                            BulkCopy(tableName, rows, bulkCopy);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogSqlBulkCopyException(tableName, rows, ex);
                throw;
            }
        }

        /// <summary>
        /// Inserts a collection of data rows into a new table. All columns in dataRow collection must
        /// be matching to the target table.
        /// </summary>
        /// <param name="tableName">the target table name</param>
        /// <param name="dataTable">the data to insert</param>
        /// <param name="columnMappings">optional column mapping if the data columns have different names in the target table</param>
        /// <param name="batchSize">optional batch size default is zero</param>
        public void SqlBulkCopy(string tableName, DataTable dataTable, Dictionary<string, string> columnMappings = null, int batchSize=0)
        {
            try
            {
                if (IsOpen())
                {
                    using (var bulkCopy = new SqlBulkCopy(CurrentConnection, SqlBulkCopyOptions.Default, GetTransaction()))
                    {
                        // Row-based overload, so column mappings and batch size travel with the
                        // rows.
                        BulkCopy(tableName, dataTable.AsEnumerable(), bulkCopy, columnMappings, batchSize);
                    }
                }
            
                else
                {
                    using (SqlConnection connection = connector.EstablishConnection())
                    {
                        using (var bulkCopy = new SqlBulkCopy(connection))
                        {
                            BulkCopy(tableName, dataTable.AsEnumerable(), bulkCopy, columnMappings, batchSize);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the mapping and batch size along with the row count to help trace mapping
                // failures.
                LogSqlBulkCopyException(tableName, dataTable, columnMappings, batchSize, ex);
                throw;
            }
        }



        /// <summary>
        /// Executes a query using the ADO.Net API
        /// </summary>
        /// <param name="query">The query to run</param>
        /// <param name="sqlParameters">SQL parameters, the fetched dataTable will contain the executed query as result</param>
        public IEnumerable<DataRow> QueryRaw(string query, SqlParameter[] sqlParameters = null)
        {
            try
            {
                if (IsOpen())
                {
                    var cmd = CreateCommand();
                    // ExecuteQueryInCommand loads the rows into a DataTable first, so the rows
                    // outlive the disposed connection.
                    return ExecuteQueryInCommand(query, cmd, sqlParameters).AsEnumerable();
                }
                
                using (SqlConnection connection = connector.EstablishConnection())
                {
                    var cmd = connection.CreateCommand();
                    return ExecuteQueryInCommand(query, cmd, sqlParameters).AsEnumerable();
                }
            }
            catch (Exception ex)
            {
                LogSqlException(query, sqlParameters, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Executes a query using the ADO.Net data set API
        /// </summary>
        /// <param name="query">The query to run</param>
        /// <param name="sqlParameters">SQL parameters, the fetched dataTable will contained in the first table of the dataset</param>
        public DataSet QueryAsDataSet(string query, SqlParameter[] sqlParameters)
        {
            // Errors come from QueryAsDataTable and are logged there.
            var ds = new DataSet();
            var dataTable = QueryAsDataTable(query, sqlParameters);
            ds.Tables.Add(dataTable);
            return ds;
        }

        /// <summary>
        /// Executes a query using the ADO.Net API.
        /// </summary>
        /// <param name="query">The query to run</param>
        /// <param name="sqlParameters">SQL parameters, the fetched dataTable will contain the executed query as result</param>
        /// <returns></returns>
        public DataTable QueryAsDataTable(string query, SqlParameter[] sqlParameters = null)
        {
            try
            {
                if (IsOpen())
                {
                    var command = CreateCommand();
                    // Only this query path applies the default timeout; otherwise ADO.NET's
                    // command default applies.
                    if (defaultCommandTimeout.HasValue)
                    {
                        command.CommandTimeout = defaultCommandTimeout.Value;
                    }

                    return ExecuteQueryInCommand(query, command, sqlParameters);
                }

                using (SqlConnection connection = connector.EstablishConnection())
                {
                    var command = connection.CreateCommand();
                    if (defaultCommandTimeout.HasValue)
                    {
                        command.CommandTimeout = defaultCommandTimeout.Value;
                    }

                    return ExecuteQueryInCommand(query, command, sqlParameters);
                }
            }
            catch (Exception ex)
            {
                LogSqlException(query, sqlParameters, ex, SafeConnectionGetter());
                throw;
            }
        }

        /// <summary>
        /// Null mappings keep SqlBulkCopy's mapping by column position.
        /// </summary>
        private static void BulkCopy(string tableName, IEnumerable<DataRow> rows, SqlBulkCopy bulkCopy,
            Dictionary<string, string> columnMappings = null, int batchSize = 0)
        {
            AddColumnMappingsTo(bulkCopy, columnMappings);

            // A batch size of 0 sends all rows in a single batch.
            bulkCopy.BatchSize = batchSize;
            // Ten minutes, that is 600 seconds, for every bulk copy regardless of the command
            // timeouts.
            bulkCopy.BulkCopyTimeout = 10 * 60;
            bulkCopy.DestinationTableName = tableName;
            // ToArray enumerates the rows once, before writing starts.
            bulkCopy.WriteToServer(rows.ToArray());
        }

        private static void AddColumnMappingsTo(SqlBulkCopy bulkCopy,Dictionary<string, string> columnMappings)
        {
            if(columnMappings == null)return;

            foreach (var columnMapping in columnMappings)
            {
                bulkCopy.ColumnMappings.Add(columnMapping.Key, columnMapping.Value);
            }
        }

        /// <summary>
        /// Gets a transaction, if there isn't one it begins a new transaction
        /// </summary>
        public SqlTransaction GetTransaction()
        {
            if (IsClosed())
            {
                // Thrown when the current flow has no connection.
                throw new DatabaseException("Connection is not established");
            }

            if (CurrentTransaction == null)
            {
                CurrentTransaction = CurrentConnection.BeginTransaction();
            }

            return CurrentTransaction;
        }

        /// <summary>
        /// Uses the SQL connection to create a SQL command
        /// </summary>
        /// <returns>the new command</returns>
        private SqlCommand CreateCommand()
        {
            if (IsClosed())
            {
                throw new DatabaseException("create command requires an open connection");
            }

            SqlCommand command = CurrentConnection.CreateCommand();
            // SqlClient refuses commands on a connection with a pending transaction unless the
            // command is enlisted in it.
            command.Transaction = GetTransaction();
            return command;
        }

        private DataSet ExecuteStoredProcedureInCommand(string storedProcedureName, SqlCommand command, SqlParameter[] sqlParameters,DataTableMapping[] dataTableMappings =null)
        {
            command.CommandText = storedProcedureName;
            command.CommandType = CommandType.StoredProcedure;
            if (sqlParameters != null)
            {
                command.Parameters.AddRange(sqlParameters);
            }

            var dataSet = new DataSet();
            var sqlDataAdapter = new SqlDataAdapter();
            if (dataTableMappings!=null)
            {
                // Lets the result tables, default-named "Table", "Table1" and so on, take
                // caller-given names.
                sqlDataAdapter.TableMappings.AddRange(dataTableMappings);
            }
            sqlDataAdapter.SelectCommand = command;
            // Fill opens and closes the connection itself only when it finds it closed.
            sqlDataAdapter.Fill(dataSet);

            return dataSet;
        }

        private static DataTable ExecuteQueryInCommand(string query, SqlCommand command, SqlParameter[] sqlParameters = null)
        {
            command.CommandText = query;
            // The parameters are attached to this command, and SqlClient rejects a parameter that
            // already belongs to another command, so the same array cannot be passed twice.
            if (sqlParameters != null)
                command.Parameters.AddRange(sqlParameters);

            using (var dataReader = command.ExecuteReader())
            {
                var dataTable = new DataTable();
                dataTable.Load(dataReader);
                return dataTable;
            }
        }

        /// <summary>
        /// Deferred and guarded, so building the log entry never throws from inside a catch block
        /// and hides the original exception.
        /// </summary>
        private Func<string> SafeConnectionGetter()
        {
            return () =>
            {
                try
                {
                    return CurrentConnection.ConnectionString;
                }
                catch
                {
                    return "Can't get connection string";
                }
            };
        }

        private static void LogSqlException(string sql, object param,Exception ex, Func<string> getConnectionString)
        {
            ex.PrepareException()
                .AddObject(KeyForLoggingSqlSentence, sql)
                .AddObject(KeyForLoggingSqlParams, param)
                .AddObject(KeyForLoggingSqlConnection , getConnectionString())
                .Submit();
        }

        private void LogSqlBulkCopyException(string tableName, IEnumerable<DataRow> rows, Exception ex)
        {
            // Count re-enumerates the rows; a lazy sequence is evaluated again here.
            var rowsCount = rows == null ? 0 : rows.Count();
            ex.PrepareException()
                .AddObject(KeyForLoggingTableName, tableName)
                .AddObject(KeyForLoggingRowsCount, rowsCount)
                .Submit();
        }

        private void LogSqlBulkCopyException(string tableName, DataTable dataTable, Dictionary<string, string> columnMappings, int batchSize, Exception ex)
        {
            var rowsCount = dataTable == null ? 0 : dataTable.Rows.Count;
            ex.PrepareException()
                .AddObject(KeyForLoggingTableName, tableName)
                .AddObject(KeyForLoggingRowsCount, rowsCount)
                .AddObject(KeyForBulkCopyColumnMapping, columnMappings)
                .AddObject(KeyForBulkCopyBatchSize, batchSize)
                .Submit();
        }

        private static void LogStoredProcedureException(string storedProcedureName, object param, Exception ex)
        {
            ex.PrepareException()
                .AddObject(KeyForLoggingStoredProcedureName, storedProcedureName)
                .AddObject(KeyForLoggingSqlParams, param).Submit();
        }
    }
}
