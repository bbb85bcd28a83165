/*
 * Holds a database name, user, host and encoded password, and formats them into a connection
 * string with Data Source, Initial Catalog, User Id and Password. The password is decoded with the
 * user name as salt each time the string is built.
 */
namespace Infrastructure.Core.Database
{
    public class EnterpriseConnectionData
    {
        private const string ConnectionTemplate = "Data Source={0};Initial Catalog={1};User Id={2};Password={3};";
        private readonly string name;
        private readonly string user;
        private readonly string passwd;
        private readonly string host;

        public EnterpriseConnectionData(string name, string user, string passwd, string host)
        {
            this.name = name;
            this.user = user;
            this.passwd = passwd;
            this.host = host;
        }

        private string DecodedPassword()
        {
            return PasswordDecode.Decode(passwd, user);
        }

        public string ConnectionString()
        {
            return string.Format(ConnectionTemplate, this.host, this.name, this.user, DecodedPassword());
        }
    }
}
