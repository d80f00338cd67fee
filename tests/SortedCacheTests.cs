/*
 * Tests of the sorted-set caches against a real Redis server: WritableSortedCache with
 * ReadonlySortedCache, and CacheSortedRepository, each writing ranked items and reading pages back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using StackExchange.Redis;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using WelbeRex.Core.Infrastructure.Redis.Implementations.Cache;
using Xunit;

namespace WelbeRex.Core.Infrastructure.Redis.Tests
{
    /// <summary>
    /// Each test deletes its own GUID key at the end, and the class has no Dispose.
    /// </summary>
    public class SortedCacheTests
    {
        private readonly string _key = "test:" + Guid.NewGuid();

        [Fact]
        public async Task WritableSortedCache_ThenReadonlySortedCache_ReadsPagesByRank()
        {
            // The connection wrapper is kept so that the test can check the key's time to live
            // directly.
            var writableConnection = new WritableConnectionMultiplexer(TestRedis.Configuration);
            var writable = new WritableSortedCache(writableConnection, NullLogger<WritableSortedCache>.Instance);
            var reader = new ReadonlySortedCache(new ReadonlyConnectionMultiplexer(TestRedis.Configuration));

            // Four items go in out of order with a one-minute lifetime.
            await writable.SetKeyAsync(_key, new List<Player> { new("c", 3), new("a", 1), new("d", 4), new("b", 2) }, TimeSpan.FromMinutes(1));
            // A key with no expiry gives a null time to live, which makes the lifted <= false, so
            // a missing expiry also fails the test.
            Assert.True(await writableConnection.GetConnection().GetDatabase().KeyTimeToLiveAsync(_key) <= TimeSpan.FromMinutes(1));

            // Start 0 with count 2 in the default ascending order gives ranks 1 and 2.
            Assert.Equal(new List<Player> { new("a", 1), new("b", 2) }, await reader.GetRangeAsync<Player>(_key, 0, 2));
            // Descending order reverses the scores, so the first two items are ranks 4 and 3.
            Assert.Equal(new List<Player> { new("d", 4), new("c", 3) }, await reader.GetRangeAsync<Player>(_key, 0, 2, Order.Descending));
            // Start 1 skips rank 1 and takes the next two items: b (2) and c (3).
            Assert.Equal(new List<Player> { new("b", 2), new("c", 3) }, await reader.GetRangeAsync<Player>(_key, 1, 2));
            // A key that does not exist is expected to return null rather than an empty list.
            Assert.Null(await reader.GetRangeAsync<Player>(_key + ":missing", 0, 2));
            await writableConnection.GetConnection().GetDatabase().KeyDeleteAsync(_key);
        }

        [Fact]
        public async Task CacheSortedRepository_KeepsEveryField_InRankOrder()
        {
            using var connection = await ConnectionMultiplexer.ConnectAsync(TestRedis.Configuration);
            var repository = new CacheSortedRepository(connection, NullLogger<CacheSortedRepository>.Instance);

            // Two items share rank 1 so that ties are covered; each Player's name must survive the
            // round trip, not only its rank.
            await repository.SetKeyAsync(_key, new List<ISortable> { new Player("x", 2), new Player("y", 1), new Player("z", 1) }, TimeSpan.FromMinutes(1));

            // Reading three items from start 0 returns the whole set, with y ahead of z at the
            // tied rank.
            Assert.Equal(new List<Player> { new("y", 1), new("z", 1), new("x", 2) }, await repository.GetRangeAsync<Player>(_key, 0, 3));
            Assert.True(await connection.GetDatabase().KeyTimeToLiveAsync(_key) <= TimeSpan.FromMinutes(1));
            await connection.GetDatabase().KeyDeleteAsync(_key);
        }
    }
}
