/*
 * Reads one sales network from XML held in a StringReader. FindCompany matches a company of that
 * network by VelvotraId and a brand the network sells, and Find looks up a network by code. The
 * second test runs two lookups on one repository, so the text must still be readable after the
 * first lookup.
 */
using System.IO;
using Infrastructure.Core.Database.SalesNetwork;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class SalesNetworkRepositoryXmlTests
    {
        private const string Xml = @"<SalesNetworks>
  <SalesNetwork>
    <Code>N1</Code>
    <Name>North</Name>
    <Brands><Brand>AUDI</Brand></Brands>
    <Sales>
      <Company><Code>C1</Code><VelvotraId>7</VelvotraId><ConnectionString>cs</ConnectionString></Company>
    </Sales>
    <Services />
  </SalesNetwork>
</SalesNetworks>";

        [Fact]
        public void FindsACompanyOfTheNetworkThatSellsTheBrand()
        {
            var company = new SalesNetworkRepositoryXml(new StringReader(Xml)).FindCompany("7", "AUDI");

            Assert.Equal("C1", company.Code);
        }

        [Fact]
        public void EveryLookupOnOneRepositoryReadsTheWholeFile()
        {
            var repository = new SalesNetworkRepositoryXml(new StringReader(Xml));

            Assert.Equal("North", repository.Find("N1").Name);
            Assert.Equal("C1", repository.FindCompany("7", "AUDI").Code);
        }
    }
}
