namespace Infrastructure.Core.SharedDomain
{
    /// <summary>
    /// A signed-in session: who, in which language, for which company and from which machine.
    /// </summary>
    public class SessionTokenDto
    {
        public long Id { get; set; }
        public int UserId { get; set; }
        public int UserDefaultLanguageId { get; set; }
        public string UserDefaultCulture { get; set; }
        public short VelvotraId { get; set; }
        public string UserLogin { get; set; }
        public string MachineName { get; set; }
    }
}
