/*
 * Tests of the two cache registrations and of DistributedCacheHelper over the caches they
 * register, against a real Redis server. Where reads must be told apart from writes, the
 * read-only cache is database 1 of the same server.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using WelbeRex.Core.Infrastructure.Redis.Extensions;
using WelbeRex.Core.Infrastructure.Redis.Implementations.Cache;
using Xunit;

namespace WelbeRex.Core.Infrastructure.Redis.Tests
{
    /// <summary>
    /// xUnit creates an instance for each test and calls Dispose after it, so every test gets a
    /// fresh key, connection and provider.
    /// </summary>
    public class DistributedCacheHelperTests : IDisposable
    {
        /// <summary>
        /// Adding defaultDatabase=1 points a cache at database 1 of the same server, so values
        /// written to database 0 through the writable cache are invisible to it.
        /// </summary>
        private static readonly string DatabaseOne = TestRedis.Configuration + ",defaultDatabase=1";
        /// <summary>
        /// Minute serves both as a lifetime under test and as the tolerance in AssertLifetime.
        /// </summary>
        private static readonly TimeSpan Minute = TimeSpan.FromMinutes(1);

        /// <summary>
        /// A GUID in the key stops tests from reading each other's values or values left over from
        /// earlier runs.
        /// </summary>
        private readonly string _key = "test:" + Guid.NewGuid();
        private readonly ConnectionMultiplexer _connection = ConnectionMultiplexer.Connect(TestRedis.Configuration);
        /// <summary>
        /// The default provider puts both caches on database 0, so the helper reads back what it
        /// writes.
        /// </summary>
        private readonly ServiceProvider _provider = BuildProvider(TestRedis.Configuration);

        private IDistributedCacheHelper Helper => _provider.GetRequiredService<IDistributedCacheHelper>();

        private static ServiceProvider BuildProvider(string readonlyConfiguration)
        {
            return new ServiceCollection()
                .AddLogging()
                .AddWritableDistributedRedisCache(options => options.Configuration = TestRedis.Configuration)
                .AddReadonlyDistributedRedisCache(options => options.Configuration = readonlyConfiguration)
                .AddSingleton<IDistributedCacheHelper, DistributedCacheHelper>()
                .BuildServiceProvider();
        }

        /// <summary>
        /// The time to live is read directly from database 0 and must lie within one minute below
        /// the expected lifetime; for ten minutes that is 9 to 10 minutes. Value throws when the
        /// key is missing or has no expiry, so that case also fails the test.
        /// </summary>
        private async Task AssertLifetime(TimeSpan lifetime)
        {
            var left = await _connection.GetDatabase().KeyTimeToLiveAsync(_key);
            Assert.InRange(left.Value, lifetime - Minute, lifetime);
        }

        /// <summary>
        /// The key is deleted from both databases because some tests write through the read-only
        /// cache on database 1.
        /// </summary>
        public void Dispose()
        {
            _connection.GetDatabase(0).KeyDelete(_key);
            _connection.GetDatabase(1).KeyDelete(_key);
            _connection.Dispose();
            _provider.Dispose();
        }

        [Fact]
        public async Task Registrations_ResolveOneSingletonEach_BoundToItsOwnOptions()
        {
            // Database 1 for the read-only cache lets the test tell the two registrations apart.
            using var provider = BuildProvider(DatabaseOne);
            var writable = provider.GetRequiredService<IWritableDistributedCache>();
            var readonlyCache = provider.GetRequiredService<IReadonlyDistributedCache>();
            Assert.Same(writable, provider.GetRequiredService<IWritableDistributedCache>());
            Assert.Same(readonlyCache, provider.GetRequiredService<IReadonlyDistributedCache>());

            // The same key is written through both caches, and each must read back its own value,
            // which shows that each registration is bound to its own options.
            await writable.SetStringAsync(_key, "written");
            await readonlyCache.SetStringAsync(_key, "read");
            Assert.Equal("written", await writable.GetStringAsync(_key));
            Assert.Equal("read", await readonlyCache.GetStringAsync(_key));

            // A null collection, passed through the static call form, and a null options delegate
            // must both throw ArgumentNullException for each registration.
            var services = new ServiceCollection();
            Assert.Throws<ArgumentNullException>(() => ServiceCollectionExtensions.AddWritableDistributedRedisCache(null, _ => { }));
            Assert.Throws<ArgumentNullException>(() => services.AddWritableDistributedRedisCache(null));
            Assert.Throws<ArgumentNullException>(() => ServiceCollectionExtensions.AddReadonlyDistributedRedisCache(null, _ => { }));
            Assert.Throws<ArgumentNullException>(() => services.AddReadonlyDistributedRedisCache(null));
        }

        [Fact]
        public async Task SetKeyAsync_RoundTripsAnObject_ForTenMinutesByDefault()
        {
            // No lifetime is given here, so the ten-minute default is checked.
            await Helper.SetKeyAsync(_key, new Player("a", 1));

            Assert.Equal(new Player("a", 1), await Helper.GetKeyAsync<Player>(_key));
            await AssertLifetime(TimeSpan.FromMinutes(10));
        }

        [Fact]
        public async Task SetKeyWithOutExpirationAsync_KeepsTheValueForAThousandDays()
        {
            // The value is expected to carry a thousand-day lifetime rather than no expiry,
            // because AssertLifetime fails on a key that has no expiry.
            await Helper.SetKeyWithOutExpirationAsync(_key, new Player("a", 1));

            Assert.Equal(new Player("a", 1), await Helper.GetKeyAsync<Player>(_key));
            await AssertLifetime(TimeSpan.FromDays(1000));
        }

        [Fact]
        public async Task RemoveKeyAsync_LeavesAMiss()
        {
            await Helper.SetKeyAsync(_key, new Player("a", 1));

            await Helper.RemoveKeyAsync(_key);

            Assert.Null(await Helper.GetKeyAsync<Player>(_key));
        }

        [Fact(Timeout = 10000)]
        public async Task GetOrSetKeyAsync_RunsTheLoaderOnceOnAMiss_EvenForConcurrentCallers()
        {
            var calls = 0;
            // The 100 ms delay keeps the first loader running while the other callers arrive, so a
            // second loader call would show up if calls were not serialized.
            Func<Task<Player>> loader = async () =>
            {
                Interlocked.Increment(ref calls);
                await Task.Delay(100);
                return new Player("loaded", 1);
            };

            // Five concurrent callers on a missing key must all get the loaded value, while the
            // counter must show the loader ran only once.
            var results = await Task.WhenAll(Enumerable.Range(0, 5).Select(_ => Helper.GetOrSetKeyAsync(_key, loader)));
            var again = await Helper.GetOrSetKeyAsync(_key, loader);

            Assert.All(results, result => Assert.Equal(new Player("loaded", 1), result));
            Assert.Equal(new Player("loaded", 1), again);
            Assert.Equal(1, calls);
            // A value stored by GetOrSetKeyAsync is expected to live for one minute.
            await AssertLifetime(Minute);

            await Helper.RemoveKeyAsync(_key);
            // After removal the loader runs again, and a value type such as int also round-trips.
            Assert.Equal(3, await Helper.GetOrSetKeyAsync(_key, () => Task.FromResult(3)));
        }

        [Fact(Timeout = 10000)]
        public async Task LockSetCacheValueAsync_SkipsANullWhenAsked_AndSurvivesAThrowingLoader()
        {
            // With setOnlyIfNotNull, a null result is returned and nothing is stored under the
            // key.
            Assert.Null(await Helper.LockSetCacheValueAsync(_key, () => Task.FromResult<Player>(null), Minute, false, setOnlyIfNotNull: true));
            Assert.False(await _connection.GetDatabase().KeyExistsAsync(_key));

            // A throwing loader must yield null rather than an exception, and the next call on the
            // same key must still complete and store 7.
            Assert.Null(await Helper.LockSetCacheValueAsync<Player>(_key, () => throw new InvalidOperationException(), Minute, false));
            Assert.Equal(7, await Helper.LockSetCacheValueAsync(_key, () => Task.FromResult(7), Minute, false));

            // A true fourth argument is expected to store the value with a thousand-day lifetime
            // instead of the given minute.
            Assert.Equal(new Player("b", 2), await Helper.LockSetCacheValueAsync(_key, () => Task.FromResult(new Player("b", 2)), Minute, true));
            await AssertLifetime(TimeSpan.FromDays(1000));
        }

        [Fact]
        public async Task GetKeyAsync_ReadsTheReadonlyCacheWhenGiven_ElseTheWritable_AndMissesOnJsonThatDoesNotFit()
        {
            using var provider = BuildProvider(DatabaseOne);
            var helper = provider.GetRequiredService<IDistributedCacheHelper>();
            // This helper is built by hand with no read-only cache and is expected to read from
            // the writable cache.
            var writableOnly = new DistributedCacheHelper(provider.GetRequiredService<IWritableDistributedCache>(), null, NullLogger<DistributedCacheHelper>.Instance);

            await helper.SetKeyAsync(_key, new Player("written", 1));
            // The write went to database 0 and the helper reads database 1, so the read misses.
            Assert.Null(await helper.GetKeyAsync<Player>(_key));
            Assert.Equal(new Player("written", 1), await writableOnly.GetKeyAsync<Player>(_key));

            // The JSON is written straight into database 1, and the helper must deserialize it
            // with System.Text.Json.
            await provider.GetRequiredService<IReadonlyDistributedCache>().SetStringAsync(_key, JsonSerializer.Serialize(new Player("read", 1)));
            Assert.Equal(new Player("read", 1), await helper.GetKeyAsync<Player>(_key));

            // A JSON string cannot be deserialized into a Player, and the read is expected to miss
            // rather than throw.
            await helper.SetKeyAsync(_key, "not a player");
            Assert.Null(await writableOnly.GetKeyAsync<Player>(_key));
        }
    }
}
