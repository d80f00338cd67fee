/*
 * Pages ranked items out of a sorted set on the read endpoint and deserializes each member's JSON
 * into T, in the same way as GetRangeAsync in CacheSortedRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache
{
    public class ReadonlySortedCache : IReadonlySortedCache
    {
        private readonly IDatabase _database;
        public ReadonlySortedCache(IReadonlyConnectionMultiplexer connectionMultiplexer)
        {
            _database = connectionMultiplexer.GetConnection().GetDatabase();
        }
        public async Task<List<T>> GetRangeAsync<T>(string key, int offset, int limit, Order order = Order.Ascending) where T : ISortable
        {
            // Ranks are inclusive, so offset 0 and limit 5 read ranks 0 to 4. An empty window or a
            // missing key yields null.
            if (limit == 0)
                return null;
            var getValues = await _database.SortedSetRangeByRankAsync(key, offset , offset  +  limit - 1 ,  order);
            if(getValues is not null && getValues.Any())
                return Array.ConvertAll(getValues, val=> JsonSerializer.Deserialize<T>(val)).ToList();
            
            return null;
        }
        
    }
}
