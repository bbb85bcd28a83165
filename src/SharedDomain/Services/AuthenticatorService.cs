/*
 * Authenticates users through an Authenticator repository and builds session tokens from the
 * result. Authenticate rejects a missing, inactive, blocked or deleted user, checked in that
 * order, and throws a specific exception for each case. PrepareSessionToken reuses Authenticate,
 * then picks the user's default enterprise and registers a token for that enterprise and the host.
 * The remaining methods pass through to the repository and throw when it returns null for a token
 * or an enterprise list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.SharedDomain.AccessControl;

namespace Infrastructure.Core.SharedDomain.Services
{
    public class AuthenticatorService
    {
        private readonly Authenticator authenticatorRepository;

        /// <summary>
        /// Leaves the repository field null, so it is only usable where the methods that are called
        /// have been overridden.
        /// </summary>
        [Obsolete("Only for Mocks")]
        public AuthenticatorService()
        {
        }

        public AuthenticatorService(Authenticator authenticatorRepository)
        {
            this.authenticatorRepository = authenticatorRepository;
        }

        /// <summary>
        /// Because the checks run in a fixed order, a user who is both inactive and blocked gets
        /// UserNotActiveException.
        /// </summary>
        public virtual VelvotraUserDto Authenticate(UserIdentity userIdentity)
        {
            var user = authenticatorRepository.Authenticate(userIdentity);

            if (user == null)
                throw new InvalidActiveDirectoryUserException(userIdentity);

            if (!user.Active)
                throw new UserNotActiveException(userIdentity);

            if (user.Blocked)
                throw new UserBlockedException(userIdentity);

            if (user.Deleted)
                throw new UserDeletedException(userIdentity);

            return user.ToDto();
        }

        /// <summary>
        /// The token is always registered for the default enterprise's id rather than one chosen by
        /// the caller; missing enterprise data throws MissingPredefinedEnterpriseException.
        /// </summary>
        public SessionTokenDto PrepareSessionToken(UserIdentity userIdentity, string host)
        {
            var user = Authenticate(userIdentity);

            var defaultEnterprise = GetDefaultEnterprise(userIdentity, user.Id);

            return authenticatorRepository.RegisterSessionToken(user, defaultEnterprise.Enterprise.Id, host);
        }

        public virtual SessionTokenDto GetSessionTokenData(long sessionTokenId)
        {
            var sessionTokenDto = authenticatorRepository.GetSessionTokenFor(sessionTokenId);
            if (sessionTokenDto == null)
                throw new UnauthorizedException();
            return sessionTokenDto;
        }

        public virtual IEnumerable<EnterpriseForUserDto> GetEnterprisesForUser(int userId)
        {
            var enterprises = authenticatorRepository.GetEnterprisesForUser(userId);
            if (enterprises == null)
                throw new UserHasNotEnterprisesException();
            return enterprises.GetAllEnterprises();
        }

        public virtual SessionTokenDto RegisterSessionToken(VelvotraUserDto velvotraUser, int enterpriseId, string host)
        {
            return authenticatorRepository.RegisterSessionToken(velvotraUser, enterpriseId, host);
        }

        /// <summary>
        /// First throws InvalidOperationException when no enterprise has this id; if several match,
        /// the first one's RealData value is used.
        /// </summary>
        public virtual bool HasRealData(short velvotraId)
        {
            return authenticatorRepository.GetAllEnterprises().First(x => x.VelvotraId == velvotraId).RealData;
        }

        /// <summary>
        /// A null enterprise list and a list without a default both throw the same exception.
        /// </summary>
        private EnterpriseForUser GetDefaultEnterprise(UserIdentity userIdentity, int velvotraUserId)
        {
            var enterprises = authenticatorRepository.GetEnterprisesForUser(velvotraUserId);

            if (enterprises == null)
                throw new MissingPredefinedEnterpriseException(userIdentity);

            var defaultEnterprise = enterprises.GetDefaultEnterprise();
            
            if (defaultEnterprise == null)
                throw new MissingPredefinedEnterpriseException(userIdentity);

            return defaultEnterprise;
        }

        public IReadOnlyCollection<Enterprise> GetEnterprisesWithRealData()
        {
            // Copies the results into a list, so the filter runs once, at call time.
            return authenticatorRepository.GetAllEnterprises().Where(e => e.RealData).ToList();
        }
    }
}
