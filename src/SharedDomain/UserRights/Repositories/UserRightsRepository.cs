/*
 * Loads the permission set that belongs to one user, given the user's identifier.
 */
namespace Infrastructure.Core.SharedDomain.UserRights.Repositories
{
    public interface UserRightsRepository
    {
        UserPermissions GetUserPermissionsFor(int userId);
    }
}
