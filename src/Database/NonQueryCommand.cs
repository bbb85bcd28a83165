/*
 * Runs a command that returns no rows and reports success with an empty DatabaseResult.
 */
using System.Data;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class NonQueryCommand : DatabaseCommand
    {
        public NonQueryCommand(string commandText, CommandType commandType = CommandType.StoredProcedure)
            : base(commandText, commandType)
        {
        }

        protected override DatabaseResult ExecuteSqlCommand(SqlCommand sqlCommand)
        {
            // The connection is opened and closed here only if it arrived closed; one the caller
            // already opened stays open, and the finally block closes it even when execution
            // throws.
            var openManually = sqlCommand.Connection.State == ConnectionState.Closed;

            try
            {
                if (openManually) sqlCommand.Connection.Open();

                sqlCommand.ExecuteNonQuery();

                return new DatabaseResult();
            }
            finally
            {
                if (openManually)
                {
                    sqlCommand.Connection.Close();
                }
            }
        }
    }
}
