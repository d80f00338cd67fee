/*
 * Registers the writable and read-only Redis caches, each with its own options type, so the two
 * endpoints are configured separately and resolved as distinct singletons.
 */
using System;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using WelbeRex.Core.Infrastructure.Redis.CustomRedisCacheOptions;
using WelbeRex.Core.Infrastructure.Redis.Implementations.Cache;
using Microsoft.Extensions.DependencyInjection;

namespace WelbeRex.Core.Infrastructure.Redis.Extensions
{
    public static class ServiceCollectionExtensions
    {
        
        public static IServiceCollection AddWritableDistributedRedisCache(this IServiceCollection services, Action<WritableOptions> setupAction) {
            // Both arguments are checked up front, so a bad call fails at registration rather than
            // when the cache is first resolved.
            if (services == null) {
                throw new ArgumentNullException(nameof(services));
            }
            if (setupAction == null) {
                throw new ArgumentNullException(nameof(setupAction));
            }
            services.AddOptions();
            // Each call adds another setup action, and the options system applies them all in
            // order, so calling this twice merges both configurations.
            services.Configure(setupAction);
            // As a singleton, one cache instance, and the connection it keeps, serves every
            // consumer.
            services.Add(ServiceDescriptor.Singleton<IWritableDistributedCache, WritableDistributedCache>());
            return services;
        }
        public static IServiceCollection AddReadonlyDistributedRedisCache(this IServiceCollection services, Action<ReadonlyOptions> setupAction) {
            if (services == null) {
                throw new ArgumentNullException(nameof(services));
            }
            if (setupAction == null) {
                throw new ArgumentNullException(nameof(setupAction));
            }
            services.AddOptions();
            services.Configure(setupAction);
            services.Add(ServiceDescriptor.Singleton<IReadonlyDistributedCache, ReadonlyDistributedCache>());
            return services;
        }
    }
}
