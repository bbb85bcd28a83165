/*
 * Reads the currency of an enterprise from its fiscal periods for the current local date. The
 * query looks for the period containing that date and, if none is found, keeps stepping back one
 * year until a period with a currency is found.
 */
using System.Data.SqlClient;
using System.Linq;
using Infrastructure.Core.Database;
using Infrastructure.Core.Time;

namespace Infrastructure.Core.SharedDomain.AccessControl.Repositories
{
    public class EnterpriseConfiguration
    {
        public string Currency { get; set; }
    }

    public class EnterpriseRepositorySql
    {
        private readonly ConnectionProvider connectionProvider;

        public EnterpriseRepositorySql(ConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public EnterpriseConfiguration GetConfiguration()
        {
            // The time part is dropped so the comparison with the period bounds works on whole
            // days.
            var date = UtcDateTime.Today.ToLocalTime().Date;

            // The loop also repeats when a matching period exists but its Moneda is null, because
            // only a non-null currency ends it.
            const string query = @"
                declare	@Currency char(3)

		        select	@Currency = Moneda
		        from	dbo.Gen_Ejercicios
		        where	( @Date between FechaInicial and FechaFinal )
		
		        while @Currency is null begin
			        set @Date = DATEADD(year, -1, @Date) 
			
			        select	@Currency = Moneda
			        from	dbo.Gen_Ejercicios
			        where	( @Date between FechaInicial and FechaFinal )
		        end 

		        select @Currency as Currency";
            // The batch always finishes with a single-row select, so First has exactly one row to
            // take.
            return connectionProvider.Query<EnterpriseConfiguration>(query, new { Date = date }).First();
        }
    }
}
