/*
 * Contract for writing ranked items to a sorted set and reading a page of them back by rank.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface ICacheSortedRepository
    {
        Task SetKeyAsync(string key, List<ISortable> data, TimeSpan? absoluteExpireTime = null);
        Task<List<T>> GetRangeAsync<T>(string key, int offset, int limit, Order order = Order.Ascending) where T : ISortable;
    }
}
