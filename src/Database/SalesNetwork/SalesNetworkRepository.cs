/*
 * Contract to list sales network companies, fetch one by id, or fetch a company by id and brand.
 */
using System.Collections.Generic;

namespace Infrastructure.Core.Database.SalesNetwork
{
    public interface SalesNetworkRepository
    {
        List<SalesNetworkCompaniesDto> FindAll();
        SalesNetworkCompaniesDto Find(string id);
        CompanyDto FindCompany(string id, string brand);
    }
}
