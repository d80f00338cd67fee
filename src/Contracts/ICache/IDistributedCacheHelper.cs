/*
 * Contract for the JSON cache helper: get, set and remove by key, plus a fill-on-miss path that
 * loads data through a caller's function under a lock. In DistributedCacheHelper, gets return
 * default on any miss or failure, and sets and removes log failures instead of throwing. A value
 * stored without an expiry still lasts only 1000 days.
 */
using System;
using System.Threading.Tasks;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    /// <summary>
    /// GetOrSetKeyAsync reads first and calls LockSetCacheValueAsync only on a miss.
    /// LockSetCacheValueAsync can also be called directly, and it too returns a value already
    /// cached by the time it holds the lock, without loading.
    /// </summary>
    public interface IDistributedCacheHelper
    {
        /// <summary>
        /// First try to get data from cache , If you hit cache return it 
        /// or else get data from callBack and save it
        /// </summary>
        /// <param name="key"></param>
        /// <param name="getDataFunc"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<T> GetOrSetKeyAsync<T>(string key,Func<Task<T>> getDataFunc,TimeSpan? duration = null,bool isWithoutExpiryTime = false);
        /// <summary>
        /// get value from cache by key
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<T> GetKeyAsync<T>(string key);
        /// <summary>
        /// set key to cache with expire time
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <param name="absoluteExpireTime"></param>
        /// <typeparam name="T"></typeparam>
        Task SetKeyAsync<T>(string key, T data, TimeSpan? absoluteExpireTime = null);
        /// <summary>
        /// set key to cache without expire time
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        Task SetKeyWithOutExpirationAsync<T>(string key, T data);
        /// <summary>
        /// remove key from cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        Task RemoveKeyAsync(string key);
        /// <summary>
        /// get lock and get data and set it into redis 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="getDataFunc"></param>
        /// <param name="duration"></param>
        /// <param name="setOnlyIfNotNull"></param>
        /// <param name="isWithoutExpiryTime"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        Task<T> LockSetCacheValueAsync<T>(string key, Func<Task<T>> getDataFunc, TimeSpan duration,
            bool isWithoutExpiryTime, bool setOnlyIfNotNull = false);
    }
}
