using System.Collections.Generic;
using System.Linq;

namespace Infrastructure.Core.SharedDomain.AccessControl
{
    public class EnterprisesForUser : List<EnterpriseForUser>
    {
        public IEnumerable<EnterpriseForUserDto> GetAllEnterprises()
        {
            return this.Select(enterprise => enterprise.ToDto()).ToList();
        }

        /// <summary>
        /// Null when no company is marked as the default.
        /// </summary>
        public EnterpriseForUser GetDefaultEnterprise()
        {
            return this.FirstOrDefault(enterprise => enterprise.IsDefault);
        }
    }
}
