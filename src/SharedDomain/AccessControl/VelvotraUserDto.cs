/*
 * Settable user data that VelvotraUser wraps and returns unchanged from ToDto; VelvotraUser itself
 * reads only Active, Blocked and Deleted.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    public class VelvotraUserDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool Blocked { get; set; }
        public bool Deleted { get; set; }
        public int DefaultLanguageId { get; set; }
        public string DefaultLanguageCultureName { get; set; }
        public string DomainUserName { get; set; }
    }
}
