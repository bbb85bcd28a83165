/*
 * Reads every service-provider-to-URL mapping with one join query and turns each dynamic row into
 * a WebServiceConfiguration.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain.WebServiceConfiguration.Repositories
{
    public class WebServiceConfigurationRepositorySql : WebServiceConfigurationRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public WebServiceConfigurationRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public IList<WebServiceConfiguration> Get()
        {
            var query = "select\t\tSP.ServiceId, Sp.ThirdPartyId,  SU.URLPath\r\n" +
                        "                       from\t\t    dbo.WEB_Service_Provider_Index\tSP\r\n" +
                        "                       inner join\tdbo.WEB_Service_URL\t\t\t\tSU\r\n" +
                        "\t\t                       on\tSP.URLId = SU.URLId";

            // Rows come back as dynamic, so the constructor call is bound at runtime, and a column
            // value that cannot convert to int, long or string fails only at that point.
            var webServiceConfigItems = connectionProvider.Query<dynamic>(query, null);

            // ToList enumerates every row before returning, which gives the caller a list it can
            // index.
            return webServiceConfigItems
                .Select(webServiceConfiguration => new WebServiceConfiguration(webServiceConfiguration.ServiceId, webServiceConfiguration.ThirdPartyId, webServiceConfiguration.URLPath)).ToList();
        }
    }
}
