namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// A company. The parameter types are those of the gen_empresas columns, since the values come
    /// straight from dynamic rows.
    /// </summary>
    public class Enterprise
    {
        public int Id { get; private set; }
        public short VelvotraId { get; private set; }
        public string Name { get; private set; }
        public string PathLogo { get; private set; }
        public bool RealData { get; private set; }

        public Enterprise(int id, short velvotraId, string name, string pathLogo, bool realData)
        {
            Id = id;
            VelvotraId = velvotraId;
            Name = name;
            PathLogo = pathLogo;
            RealData = realData;
        }
    }
}
