/*
 * Finds the URL path for a service and third-party pair by loading every configuration from the
 * repository and taking the first match.
 */
using System.Linq;
using Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories;


namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration
{
    public class WebServiceConfigurationService
    {
        private readonly WebServiceConfigurationRepository repo;

        public WebServiceConfigurationService(WebServiceConfigurationRepository repo)
        {
            this.repo = repo;
        }
        
        /// <summary>
        /// Reloads all rows on every call; a missing pair returns null.
        /// </summary>
        public virtual string  GetUrlPathFor(int serviceId, long thirdpartyId)
        {
            var results = repo.Get();
            // If several rows share the same pair, the first one in repository order wins.
            return results.FirstOrDefault(c => (c.ServiceId == serviceId) && (c.ThirdpartyId == thirdpartyId))?.UrlPath;
        }
    }
}
