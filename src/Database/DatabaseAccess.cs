/*
 * Exposes one static, settable connection factory shared by the whole process.
 */
using System.Data.SqlClient;

namespace Infrastructure.Core.Database
{
    public class DatabaseAccess
    {
        public static IDatabaseConnectionFactory ConnectionFactory;
    }
}
