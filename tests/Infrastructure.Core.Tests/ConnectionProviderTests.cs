/*
 * Exercises ConnectionProvider against a Vehicles catalog in two modes. In the first, each call
 * opens its own connection; in the second, calls share a connection set up by EstablishConnection
 * and Close ends it. The constructor rebuilds the Vehicle table before each test, so every test
 * starts with Id 1 sold and Id 2 unsold. Vehicle's properties carry the table's column names,
 * which is how the typed queries fill them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Core.Database;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class Vehicle
    {
        public int Id { get; set; }
        public string Plate { get; set; }
        public decimal Price { get; set; }
        public DateTime Registered { get; set; }
        public bool Sold { get; set; }
    }

    public class ConnectionProviderTests
    {
        private const string Catalog = "Vehicles";
        private readonly ConnectionProvider provider = TestDatabase.Provider(Catalog);

        public ConnectionProviderTests()
        {
            provider.Execute("drop table if exists Vehicle; create table Vehicle (Id int, Plate nvarchar(20), Price decimal(10,2), Registered datetime, Sold bit)");
            // An array of objects runs the insert once per element, binding each property to the @
            // parameter of the same name; the count of 2 below depends on it.
            provider.Execute("insert into dbo.Vehicle values (@Id, @Plate, @Price, @Registered, @Sold)", new[]
            {
                new Vehicle { Id = 1, Plate = "1111AAA", Price = 12500.50m, Registered = new DateTime(2024, 5, 1), Sold = true },
                new Vehicle { Id = 2, Plate = "2222BBB", Price = 9000m, Registered = new DateTime(2023, 1, 15), Sold = false }
            });
        }

        [Fact]
        public void QueriesWithoutAnEstablishedConnection()
        {
            // An anonymous object supplies @Plate by property name.
            var vehicle = provider.Query<Vehicle>("select * from Vehicle where Plate = @Plate", new { Plate = "1111AAA" }).Single();
            Assert.Equal(12500.50m, vehicle.Price);
            Assert.Equal(new DateTime(2024, 5, 1), vehicle.Registered);
            Assert.True(vehicle.Sold);

            dynamic row = provider.Query("select top 1 Plate, Id from Vehicle order by Id desc").Single();
            Assert.Equal("2222BBB", (string)row.Plate);
            Assert.Equal(2, provider.QueryScalar<int>("select count(*) from Vehicle"));
            // QueryRaw takes SqlParameter objects and returns rows that are indexed by column
            // name.
            Assert.Equal("1111AAA", provider.QueryRaw("select Plate from Vehicle where Id = @Id", new[] { new SqlParameter("@Id", 1) }).Single()["Plate"]);
            // The decimal(10,2) column keeps the CLR type decimal in the DataTable.
            Assert.Equal(typeof(decimal), provider.QueryAsDataTable("select Price from Vehicle").Columns[0].DataType);
            Assert.Equal(2, provider.QueryAsDataSet("select * from Vehicle", new SqlParameter[0]).Tables[0].Rows.Count);
            // The two result sets are read in the order the statements run. The grid is disposed
            // to release its reader.
            using (var grid = provider.QueryMultiple("select Plate from Vehicle where Id = 1; select Plate from Vehicle where Id = 2"))
            {
                Assert.Equal("1111AAA", grid.Read<string>().Single());
                Assert.Equal("2222BBB", grid.Read<string>().Single());
            }
        }

        [Fact]
        public async Task QueriesInsideAnEstablishedConnection()
        {
            provider.EstablishConnection();
            try
            {
                // Execute returns the number of affected rows, 1 for the single Id 2.
                Assert.Equal(1, provider.Execute("update Vehicle set Sold = 1 where Id = @Id", new { Id = 2 }));
                // Sees the update made on the same established connection, so both vehicles count
                // as sold.
                Assert.Equal(2, (await provider.QueryAsync<Vehicle>("select * from Vehicle where Sold = 1")).Count());
                Assert.Equal(2, provider.QueryScalar<int>("select count(*) from Vehicle"));
                Assert.Single(provider.QueryRaw("select * from Vehicle where Id = 1"));
                // Only the first result set is read before the grid is disposed. The established
                // connection must stay usable for the Close below.
                using (var grid = provider.QueryMultiple("select 1; select 2"))
                {
                    Assert.Equal(1, grid.Read<int>().Single());
                }
            }
            finally
            {
                provider.Close();
            }
            // Close drops the transaction without committing it.
            Assert.Equal(1, provider.QueryScalar<int>("select count(*) from Vehicle where Sold = 1"));
        }

        [Fact]
        public void AFailingQueryIsLoggedAndRethrown()
        {
            // Captures console output to prove the failure was logged.
            using (var console = new ConsoleCapture())
            {
                // The SqlException reaches the caller after logging, and the log text names the
                // missing table.
                Assert.Throws<SqlException>(() => provider.Query<Vehicle>("select * from Missing"));
                Assert.Contains("Missing", console.Text);
            }
        }

        [Fact]
        public void TransactionsCommitOnSuccessAndRollBackOnAnException()
        {
            var scope = new TransactionScopeSql(provider);

            // A block that returns normally is committed, so row 3 persists.
            scope.Execute(() => provider.Execute("insert into Vehicle (Id, Plate) values (3, '3333CCC')"));
            // The exception escapes Execute unchanged, and the insert of row 4 is rolled back.
            Assert.Throws<InvalidOperationException>(() => scope.Execute(() =>
            {
                provider.Execute("insert into Vehicle (Id, Plate) values (4, '4444DDD')");
                throw new InvalidOperationException("abort");
            }));

            Assert.Equal(new[] { 1, 2, 3 }, provider.Query<int>("select Id from Vehicle order by Id"));
            // Execute returns the block's value: max Id 3 plus 2 gives 5.
            Assert.Equal(5, scope.Execute(() => provider.QueryScalar<int>("select max(Id) + 2 from Vehicle")));
            // The scope leaves the provider closed once its block ends.
            Assert.True(provider.IsClosed());
        }
    }
}
