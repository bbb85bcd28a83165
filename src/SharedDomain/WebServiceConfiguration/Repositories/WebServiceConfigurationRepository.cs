/*
 * Returns the stored web service configurations as an indexable list.
 */
using System.Collections.Generic;
namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories
{
    public interface WebServiceConfigurationRepository
    {
        IList<WebServiceConfiguration> Get();
    }
}
