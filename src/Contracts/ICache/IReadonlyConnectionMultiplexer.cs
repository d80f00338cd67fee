/*
 * Supplies the connection to the read endpoint.
 */
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface IReadonlyConnectionMultiplexer
    {
        ConnectionMultiplexer GetConnection();
    }
}
