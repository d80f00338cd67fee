/*
 * Read side of the sorted-set cache: returns pages of ranked items by offset and limit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface IReadonlySortedCache {
        Task<List<T>> GetRangeAsync<T>(string key, int offset, int limit, Order order = Order.Ascending) where T : ISortable;
    }
}
