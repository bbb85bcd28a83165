/*
 * Tests the database layer against the "Procedures" catalog, which the constructor resets before
 * every test with a three-row Stock table and the GetStock procedure. GetStock first lists the
 * names of its result sets, then returns the stock rows and the distinct brands, sets @Total,
 * clears @Note, and returns 1 when the brand has no stock. That covers table naming, output values
 * and return values in one call. Later tests cover stored-procedure calls on ConnectionProvider
 * and bulk copy with and without TransactionScopeSql. They also cover company connections looked
 * up in a catalog table, fiscal-year currency, and session tokens numbered by a counter procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Infrastructure.Core.Database;
using Infrastructure.Core.Database.Parameters;
using Infrastructure.Core.SharedDomain.AccessControl;
using Infrastructure.Core.SharedDomain.AccessControl.Repositories;
using Infrastructure.Core.SharedDomain.Services;
using Xunit;

namespace Infrastructure.Core.Tests
{
    /// <summary>
    /// Batches with variables, stored procedures, output values and bulk copy.
    /// </summary>
    public class StoredProcedureTests
    {
        private const string Catalog = "Procedures";
        /// <summary>
        /// The field initializer runs for every test instance, before the constructor body resets
        /// the catalog.
        /// </summary>
        private readonly ConnectionProvider provider = TestDatabase.Provider(Catalog);

        public StoredProcedureTests()
        {
            // Two rows share a brand and one of them is sold; the third has another brand. The
            // counts asserted below rely on this split.
            provider.Execute(@"drop table if exists Stock; create table Stock (Plate nvarchar(20), Brand nvarchar(20), Price decimal(10,2), Arrived datetime, Sold bit);
                insert into Stock values ('1111AAA', 'AUDI', 30000.50, '2024-05-01', 0), ('2222BBB', 'AUDI', 21000, '2024-06-01', 1), ('3333CCC', 'SEAT', 15000, '2024-07-01', 0)");
            provider.Execute("drop procedure if exists GetStock");
            // The first select names the result sets that follow, in order. The tests read them as
            // Tables["Vehicles"] and "Brands".
            provider.Execute(@"create procedure dbo.GetStock @Brand nvarchar(20), @Total int output, @Note nvarchar(50) = null output as
                begin
                    select 'Vehicles' as TableName union all select 'Brands'
                    select Plate, Price from Stock where Brand = @Brand order by Plate
                    select distinct Brand from Stock order by Brand
                    select @Total = count(*) from Stock where Brand = @Brand
                    set @Note = null
                    if @Total = 0 return 1
                    return 0
                end");
        }

        private static IntParameter Total()
        {
            // The value is null and nullable because @Total only receives output.
            return new IntParameter("@Total", null, isNullable: true, direction: ParameterDirection.Output);
        }

        [Fact]
        public void QueryCommandsReadResultTablesOutputsAndTheReturnValue()
        {
            using (var command = new QueryCommand("dbo.GetStock"))
            {
                // @Note goes in as "x" and the procedure sets it to null. The output dictionary is
                // expected to keep the key with a null value rather than drop it.
                command.AddRange(new DatabaseParameter[] { new DatabaseParameter<string>("@Brand", "AUDI", SqlDbType.NVarChar, false, ParameterDirection.Input), Total(),
                    new DatabaseParameter<string>("@Note", "x", SqlDbType.NVarChar, true, ParameterDirection.InputOutput) });
                using (var result = command.Execute(new SqlDatabaseConnection(TestDatabase.ConnectionString(Catalog)), 0))
                {
                    Assert.Equal(eDatabaseResultType.Ok, result.DatabaseResultType);
                    // Ordered by plate, the first row of that brand has price 30000.50, compared
                    // as an exact decimal.
                    Assert.Equal(30000.50m, result.ResultSet.Tables["Vehicles"].Rows[0]["Price"]);
                    Assert.True(result.HasRows("Brands"));
                    // Two stock rows have that brand, so @Total is 2.
                    Assert.Equal(2, result.OutputVariables["@Total"]);
                    Assert.True(result.OutputVariables.ContainsKey("@Note"));
                    Assert.Null(result.OutputVariables["@Note"]);
                }
            }
        }

        [Fact]
        public void ANonZeroReturnValueIsAHandledErrorAndAFailureIsWrapped()
        {
            // The name without "dbo." also resolves. A brand with no stock makes the procedure
            // return 1, which the command reports as HandledError while still filling @Total with
            // 0.
            using (var command = new NonQueryCommand("GetStock"))
            {
                command.Add(new DatabaseParameter<string>("@Brand", "FORD", SqlDbType.NVarChar, false, ParameterDirection.Input));
                command.Add(Total());
                var result = command.Execute(new SqlDatabaseConnection(TestDatabase.ConnectionString(Catalog)), 0);
                Assert.Equal(eDatabaseResultType.HandledError, result.DatabaseResultType);
                Assert.Equal(0, result.OutputVariables["@Total"]);
            }
            using (var missing = new NonQueryCommand("dbo.Missing"))
            {
                // A procedure that does not exist raises a SqlException, which comes back wrapped
                // in DatabaseException together with the failed command.
                var failure = Assert.Throws<DatabaseException>(() => missing.Execute(new SqlDatabaseConnection(TestDatabase.ConnectionString(Catalog)), 0));
                Assert.Equal("dbo.Missing", failure.Command.CommandText);
                Assert.IsType<SqlException>(failure.InnerException);
            }
        }

        [Fact]
        public void ConnectionProviderRunsStoredProcedures()
        {
            provider.Execute("drop procedure if exists SellStock");
            provider.Execute("create procedure SellStock @Brand nvarchar(20) as update Stock set Sold = 1 where Brand = @Brand");

            // Two rows of the brand are updated, so the affected-row count is 2.
            Assert.Equal(2, provider.ExecuteStoredProcedure("SellStock", new { Brand = "AUDI" }));
            var total = new SqlParameter("@Total", SqlDbType.Int) { Direction = ParameterDirection.Output };
            // A data adapter names result sets Table, Table1 and so on, so "Table1" is the stock
            // select, placed after the list of names. The output parameter then holds 1, the one
            // row of that brand.
            var data = provider.ExecuteStoredProcedureAsQuery("GetStock", new[] { new SqlParameter("@Brand", "SEAT"), total },
                new[] { new DataTableMapping("Table1", "Vehicles") });
            Assert.Equal("3333CCC", data.Tables["Vehicles"].Rows[0]["Plate"]);
            Assert.Equal(1, total.Value);
            // Without a value for @Total, which has no default, the server error surfaces as a
            // bare SqlException.
            Assert.Throws<SqlException>(() => provider.ExecuteStoredProcedure("GetStock", new { Brand = "SEAT" }));
        }

        [Fact]
        public void BulkCopyWritesRowsInsideAndOutsideATransaction()
        {
            var table = new DataTable();
            table.Columns.Add("Matricula", typeof(string));
            table.Columns.Add("Marca", typeof(string));
            table.Columns.Add("Precio", typeof(decimal));
            table.Rows.Add("4444DDD", "KIA", 12000.25m);
            var rows = new DataTable();
            // Types are set while the table has no rows; the names and types match the Stock
            // columns.
            foreach (var name in new[] { "Plate", "Brand", "Price", "Arrived", "Sold" }) rows.Columns.Add(name);
            rows.Columns["Price"].DataType = typeof(decimal);
            rows.Columns["Arrived"].DataType = typeof(DateTime);
            rows.Columns["Sold"].DataType = typeof(bool);
            rows.Rows.Add("5555EEE", "KIA", 9000m, new DateTime(2025, 1, 2), true);
            rows.Rows.Add("6666FFF", "KIA", 9500m, new DateTime(2025, 1, 3), false);

            // The source column names differ from Stock's, so the dictionary maps each one.
            // Arrived and Sold are not mapped.
            provider.SqlBulkCopy("Stock", table, new Dictionary<string, string> { { "Matricula", "Plate" }, { "Marca", "Brand" }, { "Precio", "Price" } }, 1);
            // The first run throws after copying, so the copy is undone, the exception reaches the
            // caller, and only the one earlier row of that brand remains.
            var scope = new TransactionScopeSql(provider);
            Assert.Throws<InvalidOperationException>(() => scope.Execute(() =>
            {
                provider.SqlBulkCopy("Stock", rows.AsEnumerable());
                throw new InvalidOperationException("abort");
            }));
            Assert.Equal(1, provider.QueryScalar<int>("select count(*) from Stock where Brand = 'KIA'"));
            // This run finishes without throwing, so both rows stay and the count becomes 3.
            scope.Execute(() => provider.SqlBulkCopy("Stock", rows.AsEnumerable()));

            Assert.Equal(12000.25m, provider.QueryScalar<decimal>("select Price from Stock where Plate = '4444DDD'"));
            Assert.Equal(new DateTime(2025, 1, 2), provider.QueryScalar<DateTime>("select Arrived from Stock where Plate = '5555EEE'"));
            Assert.Equal(3, provider.QueryScalar<int>("select count(*) from Stock where Brand = 'KIA'"));
        }

        [Fact]
        public void TheFactoryResolvesCompaniesThroughTheGlobalCatalog()
        {
            // The procedure returns every company when @LicenseId is null and otherwise only the
            // matching one.
            provider.Execute("drop table if exists gen.Enterprises; create table gen.Enterprises (LicenseId int, ServerName nvarchar(50), DataBaseName nvarchar(50))");
            provider.Execute("insert into gen.Enterprises values (401, @Server, 'Company401')", new { TestDatabase.Server });
            provider.Execute("drop procedure if exists gen.SP_GetEnterpriseConnection");
            provider.Execute(@"create procedure gen.SP_GetEnterpriseConnection @LicenseId int as
                select LicenseId, ServerName, DataBaseName from gen.Enterprises where @LicenseId is null or LicenseId = @LicenseId");
            var factory = new EnterpriseConnectionFactory(TestDatabase.ConnectionString(Catalog));

            // Company 401 resolves to database Company401 on the test server.
            using (var connection = factory.GetConnection(401))
            {
                connection.Open();
                Assert.Equal("Company401", connection.SqlConnection.Database);
            }
            // An id that is not in the table throws ArgumentException, and so does the string form
            // of a known id.
            Assert.Throws<ArgumentException>(() => factory.GetConnection(402));
            Assert.Throws<ArgumentException>(() => factory.GetConnection("401"));
        }

        [Fact]
        public void TheCurrencyIsThatOfTheFiscalYearOfTodayOrOfAnEarlierOne()
        {
            var company = TestDatabase.Provider("Currency");
            company.Execute("drop table if exists Gen_Ejercicios; create table Gen_Ejercicios (Moneda char(3), FechaInicial datetime, FechaFinal datetime)");
            // Years are taken relative to today so the test does not depend on when it runs. With
            // only a fiscal year two years back, its currency is used. Once a year covering today
            // exists, that year's currency wins.
            var year = DateTime.Today.Year;
            company.Execute("insert into dbo.Gen_Ejercicios values (@Currency, @From, @To)",
                new { Currency = "EUR", From = new DateTime(year - 2, 1, 1), To = new DateTime(year - 2, 12, 31, 23, 59, 59) });

            Assert.Equal("EUR", new EnterpriseRepositorySql(company).GetConfiguration().Currency);

            company.Execute("insert into dbo.Gen_Ejercicios values (@Currency, @From, @To)",
                new { Currency = "USD", From = DateTime.Today.AddDays(-10), To = DateTime.Today.AddDays(10) });
            Assert.Equal("USD", new EnterpriseRepositorySql(company).GetConfiguration().Currency);
        }

        [Fact]
        public void SessionTokensAreRegisteredWithTheNextCounterValue()
        {
            var environment = SignInTests.CreateEnvironment("Sessions", 1);
            // Counter 15 starts at 1000. The procedure increments it and returns the new value as
            // its return value, so the first token is 1001.
            environment.Execute(@"drop table if exists Gen_Contadores; drop table if exists Gen_Sesiones_entradas;
                create table Gen_Contadores (CdgContador int, Valor bigint); insert into Gen_Contadores values (15, 1000);
                create table Gen_Sesiones_entradas (SesionId bigint, Calendario char(1))");
            environment.Execute("drop procedure if exists Gen_PA_Obtiene_Numero");
            environment.Execute(@"create procedure dbo.Gen_PA_Obtiene_Numero @CdgContador int as
                begin
                    declare @Valor bigint
                    update Gen_Contadores set Valor = Valor + 1 where CdgContador = @CdgContador
                    select @Valor = Valor from Gen_Contadores where CdgContador = @CdgContador
                    return @Valor
                end");
            var service = new AuthenticatorService(new AuthenticatorRepositorySql(environment));
            var user = new UserIdentity { Name = @"DOMAIN\ana" };

            // The token gets the counter value, the machine name and the user's default company
            // 201. A session row and an entry row are written for it.
            var session = service.PrepareSessionToken(user, "PC-7");

            Assert.Equal(1001, session.Id);
            Assert.Equal("PC-7", session.MachineName);
            Assert.Equal((short)201, session.VelvotraId);
            Assert.Equal(@"DOMAIN\ana", service.GetSessionTokenData(1001).UserLogin);
            Assert.Equal(1, environment.QueryScalar<int>("select count(*) from Gen_Sesiones_entradas where SesionId = 1001"));

            var multi = new MultiEnvironmentAuthenticatorService(new List<AuthenticatorService> { service }, service);
            // The next token takes 1002 for company 202, where the user works. Company 999 is not
            // one of the user's companies and throws.
            Assert.Equal(1002, multi.RegisterSessionToken(service.Authenticate(user), 2, "PC-8", 202).Id);
            Assert.Throws<InvalidActiveDirectoryUserException>(() => multi.RegisterSessionToken(service.Authenticate(user), 2, "PC-8", 999));
        }
    }
}
