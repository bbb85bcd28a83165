/*
 * Runs a command through a SqlDataAdapter and returns all of its result sets in one DataSet.
 */
using System.Data;
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class QueryCommand : DatabaseCommand
    {

        public QueryCommand(string commandText, CommandType commandType = CommandType.StoredProcedure)
            : base(commandText, commandType)
        {
        }

        protected override DatabaseResult ExecuteSqlCommand(SqlCommand sqlCommand)
        {
            var result = new DatabaseResult();

            using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter() { SelectCommand = sqlCommand })
            {
                var dataSet = new DataSet();
                // Fill opens a closed connection and closes it again afterwards, so unlike
                // NonQueryCommand no explicit open is needed.
                sqlDataAdapter.Fill(dataSet);

                result.ResultSet = dataSet;
            }
            return result;
        }

    }
}
