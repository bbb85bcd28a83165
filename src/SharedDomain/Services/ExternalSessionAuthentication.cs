/*
 * Looks up an external web session token by its id and turns an unknown id into an
 * InvalidTokenException, so callers never receive null.
 */
using System;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.Services
{
    public class ExternalSessionAuthentication
    {
        private readonly ExternalWebTokensRepository externalWebTokensRepository;

        public ExternalSessionAuthentication(ExternalWebTokensRepository externalWebTokensRepository)
        {
            this.externalWebTokensRepository = externalWebTokensRepository;
        }

        public SessionTokenDto Execute(long tokenId)
        {
            var externalSessionTokenDto = externalWebTokensRepository.GetTokenById(tokenId);
            // The repository's null result is the only case mapped here; other failures pass
            // through unchanged.
            if (externalSessionTokenDto == null) throw new InvalidTokenException();
            return externalSessionTokenDto;
        }
    }

    public class InvalidTokenException : Exception
    {
    }
}
