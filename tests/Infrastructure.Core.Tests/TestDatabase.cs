using System.Configuration;
using System.Data.SqlClient;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// The databases of the SQL Server stand-in that test.sh starts: the central one of the
    /// config, and company databases on the same server.
    /// </summary>
    public static class TestDatabase
    {
        public const string Central = "NUEVA_CENTRAL";

        public static string CentralConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["CentralDatabase"].ConnectionString; }
        }

        public static string Server
        {
            get { return new SqlConnectionStringBuilder(CentralConnectionString).DataSource; }
        }

        public static string ConnectionString(string catalog)
        {
            return new SqlConnectionStringBuilder(CentralConnectionString) { InitialCatalog = catalog }.ConnectionString;
        }

        public static ConnectionProvider Provider(string catalog = Central)
        {
            return new ConnectionProvider(new DatabaseConnectorFromConnectionString(ConnectionString(catalog)));
        }

        private static readonly TcpListener Refusing = StartRefusing();

        /// <summary>
        /// A loopback address whose server closes every connection at once, so connecting to it
        /// fails quickly.
        /// </summary>
        public static string Unreachable
        {
            get { return "127.0.0.1," + ((IPEndPoint)Refusing.LocalEndpoint).Port; }
        }

        private static TcpListener StartRefusing()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                while (true) listener.AcceptTcpClient().Close();
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static void Run(string catalog, string sql, object param = null)
        {
            Provider(catalog).Execute(sql, param);
        }

        /// <summary>
        /// Gives the licence a row in the central GEN_Empresas pointing at the company database,
        /// with its password encoded as the central database stores it.
        /// </summary>
        public static void AddCompany(short velvotraId, string catalog, string server = null, string publicAddress = null, int? empresaId = null, bool realData = true)
        {
            Run(Central, @"create table if not exists GEN_Empresas (EmpresaId int, VelvotraId smallint, EmpresaDn nvarchar(100),
                ImgCompany nvarchar(200), DatosReales bit, BD_Servidor nvarchar(100), BD_Nombre nvarchar(100), BD_Usuario nvarchar(50),
                BD_Passwd nvarchar(100), PublicIPAddress nvarchar(100))");
            Run(Central, "delete from dbo.GEN_Empresas where VelvotraId = @VelvotraId or EmpresaId = @EmpresaId",
                new { VelvotraId = velvotraId, EmpresaId = empresaId ?? velvotraId });
            Run(Central, @"insert into dbo.GEN_Empresas values (@EmpresaId, @VelvotraId, @Name, @Logo, @RealData, @Server, @Catalog, 'app', @Password, @PublicAddress)",
                new
                {
                    EmpresaId = empresaId ?? velvotraId, VelvotraId = velvotraId, Name = "Company " + velvotraId, Logo = "logo" + velvotraId + ".png",
                    RealData = realData, Server = server ?? Server, PublicAddress = publicAddress ?? server ?? Server, Catalog = catalog, Password = PasswordEncoding.Encode("secret", "app")
                });
        }
    }
}
