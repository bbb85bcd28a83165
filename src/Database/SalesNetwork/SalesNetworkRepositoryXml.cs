using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Infrastructure.Core.Database.SalesNetwork
{
    public class SalesNetworkRepositoryXml : SalesNetworkRepository
    {
        private readonly System.IO.TextReader textReader;
        private string xml;

        public SalesNetworkRepositoryXml(System.IO.TextReader textReader)
        {
            this.textReader = textReader;
        }

        /// <summary>
        /// A new serializer is created on every call; the root type is SalesNetworks, a list
        /// subclass.
        /// </summary>
        private static XmlSerializer Serializer()
        {
            return new XmlSerializer(typeof(SalesNetworks));
        }

        /// <summary>
        /// Deserializes the text of the reader given at construction. The reader is read to its end
        /// once and its text kept, so every call on the same instance reads the whole file.
        /// </summary>
        public virtual List<SalesNetworkCompaniesDto> FindAll()
        {
            xml = xml ?? textReader.ReadToEnd();
            return (List<SalesNetworkCompaniesDto>)Serializer().Deserialize(new System.IO.StringReader(xml));
        }

        public SalesNetworkCompaniesDto Find(string id)
        {
            var list = FindAll();
            return list.FirstOrDefault(x => x.Code == id);
        }

        /// <summary>
        /// Uses the first network listing the brand and throws if none does. companyId must parse
        /// as a short; no match returns null.
        /// </summary>
        public virtual CompanyDto FindCompany(string companyId, string brand)
        {
            var list = FindAll();
            var sales = list.First(x => x.Brands.Contains(brand)).Sales;
            return sales.FirstOrDefault(x => x.VelvotraId == System.Convert.ToInt16(companyId));
        }
    }
}
