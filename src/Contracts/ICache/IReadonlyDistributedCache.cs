/*
 * The distributed cache on the read endpoint, told apart from the writable one by its type.
 */
using Microsoft.Extensions.Caching.Distributed;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface IReadonlyDistributedCache : IDistributedCache
    {
    }
}
