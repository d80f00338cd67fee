/*
 * A RedisCache bound to WritableOptions, so the write endpoint is configured apart from the
 * read-only one; DistributedCacheHelper sends all writes and removals here.
 */
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using WelbeRex.Core.Infrastructure.Redis.CustomRedisCacheOptions;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Options;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache {
    public class WritableDistributedCache : RedisCache, IWritableDistributedCache   {
        public WritableDistributedCache(IOptions<WritableOptions> optionsAccessor) : base(optionsAccessor)
        {
        }
    }
}
