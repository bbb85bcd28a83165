/*
 * The root list of sales networks, read and written by XmlSerializer as a SalesNetworks element.
 * From copies any sequence into a new instance so it can be serialized under that root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    [XmlRoot(ElementName="SalesNetworks")]
    public class SalesNetworks : List<SalesNetworkCompaniesDto>
    { 
        public static SalesNetworks From(IEnumerable<SalesNetworkCompaniesDto> listOfSalesNetworks)
        {
            var salesNetworks = new SalesNetworks();
            salesNetworks.AddRange(listOfSalesNetworks);
            return salesNetworks;
        }
    }
}
