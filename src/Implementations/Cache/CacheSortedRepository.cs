/*
 * Stores ranked items in a Redis sorted set and reads pages of them back. SetKeyAsync writes each
 * item's JSON as a member scored by its Rank, and GetRangeAsync turns a window of ranks back into
 * objects of T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using Dasync.Collections;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache
{
    public class CacheSortedRepository : ICacheSortedRepository
    {
        private readonly IConnectionMultiplexer _connectionMultiplexer;
        private readonly IDatabase _database;
        private readonly ILogger<CacheSortedRepository> _logger;

        public CacheSortedRepository(IConnectionMultiplexer connectionMultiplexer, ILogger<CacheSortedRepository> logger )
        {
            _connectionMultiplexer = connectionMultiplexer;
            _database = _connectionMultiplexer.GetDatabase();
            _logger = logger;
        }

        public async Task<List<T>> GetRangeAsync<T>(string key, int offset, int limit,
            Order order = Order.Ascending)
            where T : ISortable
        {
            // Rank ranges are inclusive at both ends, hence the minus one: offset 20 and limit 10
            // read ranks 20 to 29. A limit of 0 is an empty window, as a stop of -1 would read to
            // the last rank.
            if (limit == 0)
                return null;
            var getValues = await _database.SortedSetRangeByRankAsync(key, offset, offset + limit - 1, order);
            if (getValues != null && getValues.Length != 0)
                return Array.ConvertAll(getValues, val => JsonSerializer.Deserialize<T>(val)).ToList();

            // A missing key or an empty window gives null, not an empty list.
            return null;
        }

        public async Task SetKeyAsync(string key, List<ISortable> collection,  TimeSpan? absoluteExpireTime = null)
        {
            try
            {
                // The adds run concurrently. Order does not matter, because the score alone places
                // each member. Items added before a failure stay in the set. The expiry, when given,
                // is set once every add is done.
                await collection.ParallelForEachAsync(async item =>
                {
                    await _database.SortedSetAddAsync(key, JsonSerializer.Serialize(item, item.GetType()), item.Rank);
                });
                if (absoluteExpireTime.HasValue)
                    await _database.KeyExpireAsync(key, absoluteExpireTime);
               
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CacheSortedRepository.SetKeyAsync - {CacheKey}", key);
            }
            _logger.LogInformation("CacheSortedRepository.SetKeyAsync - {CacheKey}", key);
        }
    }
}
