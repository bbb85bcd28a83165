using System.Collections.Generic;

namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// Reads users, their companies and their sessions, and registers new sessions.
    /// </summary>
    public interface Authenticator
    {
        VelvotraUser Authenticate(UserIdentity identity);
        VelvotraUser Get(int userId);
        SessionTokenDto RegisterSessionToken(VelvotraUserDto user, int enterpriseId, string host);
        SessionTokenDto GetSessionTokenFor(long sessionId);
        EnterprisesForUser GetEnterprisesForUser(int userId);
        IReadOnlyCollection<Enterprise> GetAllEnterprises();
    }
}
