/*
 * Looks up an external web session row in the central database by its session token and returns it
 * as a SessionTokenDto.
 */
using System.Linq;
using Infrastructure.Core.SharedDomain;

namespace Infrastructure.Core.Database
{
    public class ExternalWebTokensRepositoryCentralSql : ExternalWebTokensRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public ExternalWebTokensRepositoryCentralSql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public virtual SessionTokenDto GetTokenById(long tokenId)
        {
            // SessionToken is selected as Id, so the token comes back under that column name, and
            // top 1 keeps a single row if the token repeats.
            var query = @"
                select top 1 SessionToken as Id, VelvotraId from NUEVA_CENTRAL.dbo.ExternalWebSessions
                where SessionToken = @Token
            ";
            // When no row matches, FirstOrDefault gives the type's default.
            return connectionProvider.Query<SessionTokenDto>(query, new { Token = tokenId }).FirstOrDefault();
        }
    }
}
