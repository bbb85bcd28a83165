/*
 * Pairs a service id and a third-party id with a URL path; the setters are private, so the values
 * are fixed at construction.
 */
namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration
{
    public class WebServiceConfiguration
    {
        public int ServiceId { get; private set; }
        public long ThirdpartyId { get; private set; }
        public string UrlPath { get; private set; }

        public WebServiceConfiguration(int serviceId, long thirdpartyId, string urlPath)
        {
            ServiceId = serviceId;
            ThirdpartyId = thirdpartyId;
            UrlPath = urlPath;
        }
    }
}
