namespace Infrastructure.Core.SharedDomain.UserRights
{
    /// <summary>
    /// One row of a user's rights: an operation, granted or denied.
    /// </summary>
    public class UserPermission
    {
        public PermissionDefinition PermissionDefinition { get; set; }
        public bool HasPermission { get; set; }
    }
}
