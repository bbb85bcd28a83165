/*
 * Contract that hands out a SqlConnection; implementers decide how to create it.
 */
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public interface DatabaseConnector
    {
        SqlConnection EstablishConnection();
   }
}
