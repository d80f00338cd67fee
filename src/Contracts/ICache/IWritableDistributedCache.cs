/*
 * The distributed cache on the write endpoint, told apart from the read-only one by its type.
 */
using Microsoft.Extensions.Caching.Distributed;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface IWritableDistributedCache : IDistributedCache
    {
    }
}
