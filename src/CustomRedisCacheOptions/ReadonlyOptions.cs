/*
 * RedisCacheOptions under its own type, so the read endpoint has its own configuration.
 */
using Microsoft.Extensions.Caching.StackExchangeRedis;

namespace WelbeRex.Core.Infrastructure.Redis.CustomRedisCacheOptions
{
    public class ReadonlyOptions : RedisCacheOptions
    {

    }
}
