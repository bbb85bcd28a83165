/*
 * Loads a user's permissions with one SQL query through the ConnectionProvider and wraps the
 * resulting rows in UserPermissions.
 */
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.UserRights.Repositories
{
    public class UserRightsRepositorySql : UserRightsRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public UserRightsRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public UserPermissions GetUserPermissionsFor(int userId)
        {
            // The union merges the user's explicit permission rows with every operation granted
            // through the user's profiles, which always count as granted. Union drops exact
            // duplicate rows, but an operation stored as denied for the user and also granted by a
            // profile appears twice, once with each value.
            var sql = @"
                    select OperacionID as permissionDefinition, Permiso as hasPermission
		            from Gen_Users_Permissions
		            where UsuarioID = @UserId
                union
                    select distinct OperacionId as permissionDefinition, CAST(1 as bit) as hasPermission
		            from dbo.Gen_PerfilesxUsuario PU
		            inner join dbo.Gen_PerfilesxOperaciones PO on PU.PerfilId = PO.PerfilId
		            where UsuarioId = @UserId";

            var results = connectionProvider.Query<UserPermission>(sql, new { UserId = userId }).ToList();
            return new UserPermissions(results);
        }
    }
}
