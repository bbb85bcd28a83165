using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Core.SharedDomain.UserRights
{
    public class UserPermissions
    {
        private readonly IList<UserPermission> permissions;

        public UserPermissions(IList<UserPermission> permissions)
        {
            this.permissions = permissions;
        }

        /// <summary>
        /// Held when some row grants it and none denies it: a denial stands over a grant.
        /// </summary>
        public bool Has(PermissionDefinition permissionDefinition)
        {
            var rows = permissions.Where(permission => permission.PermissionDefinition == permissionDefinition).ToList();
            return rows.Any() && rows.All(permission => permission.HasPermission);
        }
    }
}
