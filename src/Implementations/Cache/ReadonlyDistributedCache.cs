/*
 * A RedisCache bound to ReadonlyOptions, so the read endpoint's settings stay apart from the
 * writable cache's; IOptions is covariant, which lets the base constructor accept them.
 */
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using WelbeRex.Core.Infrastructure.Redis.CustomRedisCacheOptions;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Options;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache {
    public class ReadonlyDistributedCache : RedisCache, IReadonlyDistributedCache
    {
        public ReadonlyDistributedCache(IOptions<ReadonlyOptions> optionsAccessor) : base(optionsAccessor)
        {
        }
    }
}
