/*
 * Exceptions raised by access control: two carry the UserIdentity that could not be authenticated
 * or lacked a predefined enterprise, and UnauthorizedException carries nothing.
 */
using System;

namespace Infrastructure.Core.SharedDomain.AccessControl
{
    public class InvalidActiveDirectoryUserException : Exception
    {
        /// <summary>
        /// Exposed so handlers can report which identity failed.
        /// </summary>
        public readonly UserIdentity UserIdentity;

        public InvalidActiveDirectoryUserException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }

    public class UnauthorizedException : Exception
    {
    }

    public class MissingPredefinedEnterpriseException : Exception
    {
        public readonly UserIdentity UserIdentity;
        public MissingPredefinedEnterpriseException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }
}
