namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// A user as read from the database, with the states that decide whether it may sign in.
    /// </summary>
    public class VelvotraUser
    {
        private readonly VelvotraUserDto user;

        public VelvotraUser(VelvotraUserDto user)
        {
            this.user = user;
        }

        public bool Active { get { return user.Active; } }
        public bool Blocked { get { return user.Blocked; } }
        public bool Deleted { get { return user.Deleted; } }

        public VelvotraUserDto ToDto()
        {
            return user;
        }
    }
}
