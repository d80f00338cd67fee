/*
 * Supplies the connection to the write endpoint.
 */
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Contracts.ICache
{
    public interface IWritableConnectionMultiplexer
    {
        ConnectionMultiplexer GetConnection();
    }
}
