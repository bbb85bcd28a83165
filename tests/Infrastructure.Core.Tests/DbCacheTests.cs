/*
 * Tests DbCache, which creates a generated subclass of VehicleRepository. Its [Cacheable] methods
 * keep results in Redis, and its [InvalidateCacheEntry] methods clear the entries of the named
 * type. Calls counts how often a real method body ran, so a cache hit leaves it unchanged. The
 * constructor deletes the type's entries before each test, so rows from an earlier test cannot
 * turn a first call into a hit.
 */
using System.Threading;
using System.Threading.Tasks;
using Infrastructure.Core.Database.Cache;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class VehicleRepository
    {
        private readonly string prefix;

        public VehicleRepository(string prefix)
        {
            this.prefix = prefix;
        }

        public int Calls { get; private set; }

        /// <summary>
        /// The methods are virtual so the generated class can override them. The key is built from
        /// type name, method name and argument values.
        /// </summary>
        [Cacheable]
        public virtual string GetName(int id)
        {
            Calls++;
            return prefix + id;
        }

        [Cacheable]
        public virtual string Find(ModelForTesting model, string brand)
        {
            Calls++;
            // A null model is handled here, and the proxy must accept null too when it builds the
            // key.
            return (model == null ? "none" : model.ModelYear) + brand;
        }

        /// <summary>
        /// Cached for one second. The result includes Calls, so a re-run body returns a new value.
        /// </summary>
        [Cacheable(1)]
        public virtual string Current(int id)
        {
            Calls++;
            return prefix + Calls;
        }

        /// <summary>
        /// The cached value is the int; the proxy hands it back wrapped in a Task.
        /// </summary>
        [Cacheable]
        public virtual async Task<int> CountAsync(int id)
        {
            Calls++;
            await Task.Yield();
            return id * 2;
        }

        /// <summary>
        /// The body is empty, so its whole effect comes from clearing the entries.
        /// </summary>
        [InvalidateCacheEntry(typeof(VehicleRepository))]
        public virtual void Save()
        {
        }

        [InvalidateCacheEntry(typeof(VehicleRepository))]
        public virtual async Task SaveAsync()
        {
            Calls++;
            await Task.Yield();
        }
    }

    public class DbCacheTests
    {
        /// <summary>
        /// "car-" is passed on to the VehicleRepository constructor.
        /// </summary>
        private readonly VehicleRepository repository = DbCache.CreateCacheFor<VehicleRepository>("car-");

        public DbCacheTests()
        {
            DbCache.DeleteEntriesFor(typeof(VehicleRepository));
        }

        [Fact]
        public void ASecondCallIsAnsweredFromRedis()
        {
            Assert.Equal("car-5", repository.GetName(5));
            Assert.Equal("car-5", repository.GetName(5));

            Assert.Equal(1, repository.Calls);
            // The stored value is JSON text, hence the quotes around car-5.
            Assert.Equal("\"car-5\"", (string)DbCache.GetValueFor("VehicleRepository", "GetName", new object[] { 5 }));
        }

        [Fact]
        public void ProxiesOfOneTypeShareOneGeneratedClass()
        {
            // A different prefix still reuses the generated class built for the type.
            Assert.Same(repository.GetType(), DbCache.CreateCacheFor<VehicleRepository>("bus-").GetType());
        }

        [Fact]
        public void OtherArgumentsMakeOtherKeys()
        {
            repository.GetName(5);
            repository.GetName(6);
            // New ModelForTesting instances with equal values produce the same key. So of the six
            // calls only the repeated (B, 2020, "y") call is a hit, which leaves Calls at 5.
            repository.Find(new ModelForTesting { BrandId = "A", ModelYear = "2020" }, "x");
            repository.Find(new ModelForTesting { BrandId = "B", ModelYear = "2020" }, "x");
            repository.Find(new ModelForTesting { BrandId = "B", ModelYear = "2020" }, "y");
            repository.Find(new ModelForTesting { BrandId = "B", ModelYear = "2020" }, "y");

            Assert.Equal(5, repository.Calls);
        }

        [Fact]
        public void ANullArgumentTakesItsOwnPlaceInTheKey()
        {
            Assert.Equal("nonex", repository.Find(null, "x"));
            Assert.Equal("nonex", repository.Find(null, "x"));

            Assert.Equal(1, repository.Calls);
            Assert.Equal("\"nonex\"", (string)DbCache.GetValueFor("VehicleRepository", "Find", new object[] { null, "x" }));
        }

        [Fact]
        public void AnEntryExpiresAfterItsSeconds()
        {
            Assert.Equal("car-1", repository.Current(1));
            Assert.Equal("car-1", repository.Current(1));
            // Waits 1.5 seconds, past the one-second lifetime, so the next call runs the body and
            // Calls becomes 2.
            Thread.Sleep(1500);

            Assert.Equal("car-2", repository.Current(1));
        }

        [Fact]
        public async Task AnAsyncResultIsCachedAndComesBackAsATask()
        {
            Assert.Equal(8, await repository.CountAsync(4));
            await Task.Delay(300);

            Assert.Equal(8, await repository.CountAsync(4));
            Assert.Equal(1, repository.Calls);
        }

        [Fact]
        public void InvalidatingClearsTheTypesEntries()
        {
            repository.GetName(5);
            repository.Save();
            repository.GetName(5);

            // Save cleared the entry, so the second GetName ran the body again.
            Assert.Equal(2, repository.Calls);
        }

        [Fact]
        public async Task AnAsyncMethodWithoutResultRunsAndInvalidates()
        {
            repository.GetName(5);
            await repository.SaveAsync();
            repository.GetName(5);

            // SaveAsync counts too: GetName, SaveAsync and GetName again after invalidation give
            // 3.
            Assert.Equal(3, repository.Calls);
        }
    }
}
