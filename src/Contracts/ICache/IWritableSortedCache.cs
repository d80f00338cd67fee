/*
 * Write side of the sorted-set cache: adds ranked items under a key, scored by Rank.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Domain.ICommon;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface IWritableSortedCache
    {
       Task SetKeyAsync<T>(string key, List<T> collection,  TimeSpan? absoluteExpireTime = null) where T : ISortable;
    }
}
