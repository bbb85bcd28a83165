/*
 * Exceptions for users who may not proceed. The blocked, deleted and not-active cases carry the
 * UserIdentity that was checked, while the missing-companies case carries no data, and every one
 * uses the base Exception's default message.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    using System;

    public class UserBlockedException : Exception
    {
        public readonly UserIdentity UserIdentity;

        public UserBlockedException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }

    public class UserDeletedException : Exception
    {
        public readonly UserIdentity UserIdentity;

        public UserDeletedException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }

    public class UserNotActiveException : Exception
    {
        public readonly UserIdentity UserIdentity;
        private int userId;

        public UserNotActiveException(UserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }

        public UserNotActiveException(int userId)
        {
            this.userId = userId;
        }
    }

    /// <summary>
    /// Holds no user data, so a handler learns only that the user has no companies.
    /// </summary>
    public class UserHasNotEnterprisesException : Exception
    {
    }
}
