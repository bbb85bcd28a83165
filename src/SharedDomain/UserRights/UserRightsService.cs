/*
 * Answers one permission question by loading the user's permissions from the repository on every
 * call and letting UserPermissions.Has decide. A user with no rows for the permission is refused.
 */
using Infrastructure.Core.SharedDomain.UserRights.Repositories;

namespace Infrastructure.Core.SharedDomain.UserRights
{
    public class UserRightsService
    {
        private readonly UserRightsRepository userRightsRepository;

        public UserRightsService(UserRightsRepository userRightsRepository)
        {
            this.userRightsRepository = userRightsRepository;
        }

        public virtual bool HasPermission(int userId, PermissionDefinition permissionDefinition)
        {
            return userRightsRepository.GetUserPermissionsFor(userId).Has(permissionDefinition);
        }
    }
}
