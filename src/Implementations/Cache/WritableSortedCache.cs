/*
 * Writes ranked items of T into a sorted set on the write endpoint, each stored as its JSON and
 * scored by its Rank.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using Dasync.Collections;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache
{
    public class WritableSortedCache : IWritableSortedCache
    {
        private readonly IDatabase _database;
        private readonly ILogger<WritableSortedCache> _logger;

        public WritableSortedCache(IWritableConnectionMultiplexer connectionMultiplexer ,ILogger<WritableSortedCache> logger )
        {
            _database = connectionMultiplexer.GetConnection().GetDatabase();
            _logger = logger;
        }

      
        public async Task SetKeyAsync<T>(string key, List<T> collection,  TimeSpan? absoluteExpireTime = null) where T : ISortable
        {
            try
            {
                // The adds run concurrently, and the score alone places each member. If a member's
                // JSON already exists, only its score is updated. Items added before a failure
                // remain in the set. The expiry, when given, is set once every add is done.
                await collection.ParallelForEachAsync(async item =>
                {
                    await _database.SortedSetAddAsync(key, JsonSerializer.Serialize(item), item.Rank);
                });
                if (absoluteExpireTime.HasValue)
                    await _database.KeyExpireAsync(key, absoluteExpireTime);
               
            }
            catch (Exception e)
            {
                _logger.LogError(e, "WritableSortedCache.SetKeyAsync - {CacheKey}", key);
            }
            // This is logged after the try, so it also follows a logged failure.
            _logger.LogInformation("WritableSortedCache.SetKeyAsync - {CacheKey}", key);
        }
    }
}
