// Stand-in for the legacy cls_WS_Connection, written from its one caller (DbConnectionProvider):
// it opens the company database that the licence's row in the central GEN_Empresas names, with
// the login of the central connection string named "CentralDatabase" in the config.
using System.Configuration;
using System.Data.SqlClient;

namespace WS_Common_Management
{
    public class cls_WS_Connection
    {
        public SqlConnection Connection { get; private set; }

        /// <summary>
        /// An empty centralServer keeps the server of the central connection string.
        /// </summary>
        public void EstablishConnection(short licenseId, string centralServer)
        {
            var central = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["CentralDatabase"].ConnectionString);
            if (!string.IsNullOrEmpty(centralServer)) central.DataSource = centralServer;

            var company = new SqlConnectionStringBuilder(central.ConnectionString);
            using (var connection = new SqlConnection(central.ConnectionString))
            using (var command = new SqlCommand("select BD_Servidor, BD_Nombre from dbo.GEN_Empresas where VelvotraId = @VelvotraId", connection))
            {
                command.Parameters.AddWithValue("@VelvotraId", licenseId);
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read()) throw new System.ArgumentException("Unknown license id: " + licenseId);
                    company.DataSource = reader.GetString(0);
                    company.InitialCatalog = reader.GetString(1);
                }
            }

            Connection = new SqlConnection(company.ConnectionString);
            Connection.Open();
        }
    }
}
