/*
 * Wraps a single SqlCommand that subclasses run through ExecuteSqlCommand, and turns its outcome
 * into a DatabaseResult. The constructor registers a RETURN_VALUE parameter before any caller
 * parameters are added. Execute applies the timeout, attaches the caller's SqlConnection, runs the
 * subclass step, then classifies the result from RETURN_VALUE and copies output parameters into
 * it. Any failure in those steps is rethrown as a DatabaseException that carries the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Infrastructure.Core.Database.Parameters;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core.Database
{
    /// <summary>
    /// DbCommand Class.  This class is used to represent the 
    /// command passed to a database to perform an action.
    /// </summary>
    public abstract class DatabaseCommand : IDisposable
    {
        /// <summary>
        /// The one command reused by every call; Add and AddRange only append to its parameters,
        /// and ToSqlCommand hands out this same instance.
        /// </summary>
        private readonly SqlCommand mySqlCommand;

        protected DatabaseCommand(string commandText, CommandType commandType)
        {
            mySqlCommand = new SqlCommand {CommandType = commandType, CommandText = commandText};
            // Registered first and by name so SetResultType can find it after execution; the
            // initial value is 0.
            var returnParam = new SqlParameter("RETURN_VALUE", SqlDbType.BigInt)
            {Direction = ParameterDirection.ReturnValue, Size = 8, Value = 0};
            mySqlCommand.Parameters.Add(returnParam);
        }

        public void Add(DatabaseParameter dbParameter)
        {
            mySqlCommand.Parameters.Add(dbParameter.ToSqlParameter());
        }

        public void AddRange(IEnumerable<DatabaseParameter> paramArray)
        {
            foreach (DatabaseParameter parameter in paramArray)
            {
                mySqlCommand.Parameters.Add(parameter.ToSqlParameter());
            }
        }

        public DatabaseResult Execute(IDatabaseConnection dbConnection, int timeout)
        {
            // This check sits outside the try, so whatever it throws reaches the caller unwrapped.
            ExceptionHelper.ThrowArgumentNullException(dbConnection, "dbConnection");
            SqlCommand sqlCommand = null;
            try
            {
                sqlCommand = ToSqlCommand(timeout);
                sqlCommand.Connection = dbConnection.SqlConnection;
                var result = ExecuteSqlCommand(sqlCommand);
                SetResultType(result);
                ReadOutputVariables(result);
                return result;
            }
            catch (Exception e)
            {
                // The command is attached so a handler can read its text and parameters from the
                // exception.
                throw new DatabaseException("QueryCommand failed execution. See InnerException for details.", e, sqlCommand);
            }
        }

        protected abstract DatabaseResult ExecuteSqlCommand(SqlCommand sqlCommand);

        /// <summary>
        /// Returns a SqlCommand.
        /// </summary>
        /// <returns>SqlCommand</returns>
        public SqlCommand ToSqlCommand(int timeout)
        {
            // Zero or negative means the default: a timeout of 0 or -5 becomes 60 seconds, while
            // 30 stays 30.
            mySqlCommand.CommandTimeout = timeout > 0 ? timeout : 60;
            return mySqlCommand;
        }

        protected void SetResultType(DatabaseResult result)
        {
            // Only a return value of exactly 0 counts as Ok; any other value, for example 1 or -1,
            // becomes HandledError.
            if (Convert.ToInt64(mySqlCommand.Parameters["RETURN_VALUE"].Value) == 0)
                result.DatabaseResultType = eDatabaseResultType.Ok;
            else
                result.DatabaseResultType = eDatabaseResultType.HandledError;
        }

        protected void ReadOutputVariables(DatabaseResult result)
        {
            foreach (SqlParameter p in mySqlCommand.Parameters)
            {
                // Only Output and InputOutput parameters are copied, keyed by their parameter name
                // as given, such as "@TimeStamp"; a database NULL is stored as a .NET null.
                if (p.Direction == ParameterDirection.Output ||
                    p.Direction == ParameterDirection.InputOutput)
                {
                    if (DBNull.Value.Equals(p.Value))
                        result.OutputVariables.Add(p.ParameterName, null);
                    else
                        result.OutputVariables.Add(p.ParameterName, p.Value);
                }
            }
        }

        public virtual void Dispose()
        {
            // Releases only the wrapped command; the DatabaseResult returned by Execute is
            // disposed separately.
            mySqlCommand.Dispose();
        }

    }
}
