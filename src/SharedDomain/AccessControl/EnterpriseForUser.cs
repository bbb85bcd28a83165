/*
 * Pairs a company with the user's default flag and converts both ways to the flat
 * EnterpriseForUserDto, copying each field one by one.
 */
namespace Infrastructure.Core.SharedDomain.AccessControl
{
    /// <summary>
    /// A company a user may work in, and whether it is the user's default one.
    /// </summary>
    public class EnterpriseForUser
    {
        public Enterprise Enterprise { get; private set; }
        public bool IsDefault { get; private set; }

        public EnterpriseForUser(Enterprise enterprise, bool isDefault)
        {
            Enterprise = enterprise;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Rebuilds the Enterprise from the DTO's flat fields. A field added to one side must be
        /// added both here and in ToDto, or it is lost on a round trip.
        /// </summary>
        public EnterpriseForUser(EnterpriseForUserDto dto)
            : this(new Enterprise(dto.Id, dto.VelvotraId, dto.Name, dto.PathLogo, dto.RealData), dto.IsDefault)
        {
        }

        public EnterpriseForUserDto ToDto()
        {
            return new EnterpriseForUserDto
            {
                Id = Enterprise.Id,
                VelvotraId = Enterprise.VelvotraId,
                Name = Enterprise.Name,
                PathLogo = Enterprise.PathLogo,
                RealData = Enterprise.RealData,
                IsDefault = IsDefault
            };
        }
    }
}
