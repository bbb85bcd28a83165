/*
 * Contract for fetching a session token record by its numeric id.
 */
using Infrastructure.Core.SharedDomain;

namespace Infrastructure.Core.Database
{
    public interface ExternalWebTokensRepository
    {
        SessionTokenDto GetTokenById(long tokenId);
    }
}
