/*
 * Reads and writes JSON values through two distributed caches. Reads go to the read-only cache
 * when one was injected and to the writable one otherwise, while every write and removal goes to
 * the writable one. On a miss, GetOrSetKeyAsync passes to LockSetCacheValueAsync, which takes a
 * per-key semaphore held by this instance, checks the cache again, then calls the caller's loader
 * and stores its result. Read and write failures are logged rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache
{
    /// <summary>
    /// This class is used to save and restore cache from redis
    /// </summary>
    public class DistributedCacheHelper : IDistributedCacheHelper
    {
        private readonly IWritableDistributedCache _writableDistributedCache;
        private readonly IReadonlyDistributedCache _readonlyDistributedCache;
        private readonly ILogger<DistributedCacheHelper> _logger;
        /// <summary>
        /// This holds one semaphore per cache key, created on first use. The Lazy wrapper makes two
        /// callers racing in GetOrAdd wait on the same SemaphoreSlim.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<SemaphoreSlim>> _semaphores = new();

        public DistributedCacheHelper(IWritableDistributedCache writableDistributedCache,
            IReadonlyDistributedCache readonlyDistributedCache,
            ILogger<DistributedCacheHelper> logger)
        {
            // The writable cache is required. The read-only cache may be null, in which case
            // GetKeyAsync reads from the writable one.
            _writableDistributedCache = writableDistributedCache ?? throw new ArgumentNullException(nameof(writableDistributedCache));
            _readonlyDistributedCache = readonlyDistributedCache;
            _logger = logger;
        }

        public async Task<T> GetOrSetKeyAsync<T>(string key, Func<Task<T>> getDataFunc, TimeSpan? duration = null , bool isWithoutExpiryTime = false)
        {
            var value = await GetKeyAsync<T>(key);
            // Null, or default for a value type, means a miss: the key is absent, its JSON did not
            // deserialize, or the read failed.
            if (!EqualityComparer<T>.Default.Equals(value, default))
                return value;
            // Without a duration, the filled value expires after one minute.
            return await LockSetCacheValueAsync(key, getDataFunc, duration ?? TimeSpan.FromMinutes(1) , isWithoutExpiryTime);
        }

        /// <summary>
        /// Get value from cache by key
        /// </summary>
        /// <param name="key"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<T> GetKeyAsync<T>(string key)
            
        {
            try
            {
                var json = _readonlyDistributedCache==null? await _writableDistributedCache.GetStringAsync(key): await _readonlyDistributedCache.GetStringAsync(key);
                if (json == null)
                    return default;
                try
                {
                    return JsonSerializer.Deserialize<T>(json);
                }
                catch (Exception)
                {
                    // JSON that does not fit T is treated as a miss, without logging.
                    return default;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "DistributedCacheHelper.GetKeyAsync - {CacheKey}", key);
                return default;
            }
        }

        /// <summary>
        /// Set the value without expiry time
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <typeparam name="T"></typeparam>
        public async Task SetKeyWithOutExpirationAsync<T>(string key, T data)
        {
            try
            {
                // The entry still gets an absolute expiry, 1000 days from now.
                var options = new DistributedCacheEntryOptions()
                    .SetAbsoluteExpiration(TimeSpan.FromDays(1000));
                var json = JsonSerializer.Serialize(data);
                await _writableDistributedCache.SetStringAsync(key, json, options);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "DistributedCacheHelper.SetKeyWithOutExpirationAsync - {CacheKey}", key);
            }
        }

        /// <summary>
        /// Remove key from cache
        /// </summary>
        /// <param name="key"></param>
        public async Task RemoveKeyAsync(string key)
        {
            try
            {
                await _writableDistributedCache.RemoveAsync(key);
            }
           
            catch (Exception e)
            {
                _logger.LogError(e, "DistributedCacheHelper.RemoveKeyAsync - {CacheKey}", key);
            }
        }

        public async Task SetKeyAsync<T>(string key, T data,
            TimeSpan? absoluteExpireTime = null)
        {
            // Ten minutes is the lifetime when the caller gives none.
            var options = new DistributedCacheEntryOptions()
                .SetAbsoluteExpiration(absoluteExpireTime ?? TimeSpan.FromMinutes(10));
            try
            {
                var json = JsonSerializer.Serialize(data);
                await _writableDistributedCache.SetStringAsync(key, json, options);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "DistributedCacheHelper.SetKeyAsync - {CacheKey} - {CacheExpirationTime}", key,
                    options.AbsoluteExpirationRelativeToNow);
            }
        }

        /// <summary>
        /// get lock and set the value in cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="getDataFunc"></param>
        /// <param name="duration"></param> 
        public async Task<T> LockSetCacheValueAsync<T>(string key, Func<Task<T>> getDataFunc, TimeSpan duration, bool isWithoutExpiryTime ,bool setOnlyIfNotNull  = false )
        {
            var data = default(T);
            var @lock = _semaphores.GetOrAdd(key, _ => new Lazy<SemaphoreSlim>(() => new SemaphoreSlim(1, 1))).Value;
            try
            {
                // The semaphore only orders callers inside this process. Other processes sharing
                // the cache can still fill the same key at the same time.
                await @lock.WaitAsync();
                // Checking again after the wait lets callers that queued behind the first filler
                // return its stored value instead of running the loader again.
                var value = await GetKeyAsync<T>(key);
                if (!EqualityComparer<T>.Default.Equals(value, default))
                    return value;
                data = await GetDataAndSetKey(key, getDataFunc, duration, isWithoutExpiryTime, setOnlyIfNotNull);
            }
            catch (Exception e)
            {
                // A loader or write failure is logged, and default is returned.
                _logger.LogError(e, "DistributedCacheHelper.LockSetCacheValueAsync - {CacheKey}", key);
            }
            finally
            {
                // Releasing in finally keeps a failing loader from leaving the key blocked for
                // later callers.
                @lock.Release();
            }

            return data;
        }

        private async Task<T> GetDataAndSetKey<T>(string key, Func<Task<T>> getDataFunc, TimeSpan duration,  bool isWithoutExpiryTime ,bool setOnlyIfNotNull)
        {
            var data = await getDataFunc();
            // With setOnlyIfNotNull, a null result is returned unstored, so the next call tries
            // the loader again. Otherwise it is stored as the JSON text null, which GetKeyAsync
            // still reads back as a miss.
            if (data == null && setOnlyIfNotNull)
                return data;
            if (isWithoutExpiryTime)
                await SetKeyWithOutExpirationAsync(key, data);
            else
                await SetKeyAsync(key, data, duration);
            return data;
        }
    }
}
