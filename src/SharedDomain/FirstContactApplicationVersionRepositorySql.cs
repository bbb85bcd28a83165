/*
 * Returns the FirstContactVersion of the gen.VersionControl row with the latest RegistrationDate,
 * or null when the table is empty. When several rows share the latest date, which of them is
 * picked is unspecified.
 */
using System.Linq;
using Infrastructure.Core.Database;

namespace Infrastructure.Core.SharedDomain
{
   
    public class FirstContactApplicationVersionRepositorySql : ApplicationVersionRepository
    {
        private readonly ConnectionProvider connectionProvider;

        public FirstContactApplicationVersionRepositorySql(ConnectionProvider connectionProvider)
        {            
            this.connectionProvider = connectionProvider;
        }
        
        public string GetCurrent()
        {
            return connectionProvider.Query<string>(
                @"select top 1 [FirstContactVersion]  
                     from	gen.VersionControl
                     order by [RegistrationDate] desc")
                     .FirstOrDefault();
        }
    }
}
