/*
 * Describes one sales network as a SalesNetwork XML element: its code, its name, its brands as
 * Brand items, one importer company, and lists of sales and service companies.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    [XmlType(TypeName = "SalesNetwork")]
    public class SalesNetworkCompaniesDto
    {
        public string Code { get; set; }
        public string Name { get; set; }
        [XmlArrayItem("Brand")]
        public List<string> Brands { get; set; }
        public CompanyDto Importer { get; set; }
        public List<CompanyDto> Sales { get; set; }
        public List<CompanyDto> Services {get; set; }
    }
}
