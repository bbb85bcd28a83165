namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// Who signs in: the Windows account name, and the user id where it is known.
    /// </summary>
    public class UserIdentity
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
