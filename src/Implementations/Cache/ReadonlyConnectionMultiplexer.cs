/*
 * Opens one Redis connection to the read endpoint from a connection string, synchronously in the
 * constructor, and returns that same connection each time, for ReadonlySortedCache to take its
 * database from.
 */
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using StackExchange.Redis;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache
{
    public class ReadonlyConnectionMultiplexer : IReadonlyConnectionMultiplexer {
        private readonly ConnectionMultiplexer _connectionMultiplexer;
        public ReadonlyConnectionMultiplexer(string connectionString)
        {
            _connectionMultiplexer = ConnectionMultiplexer.Connect(connectionString);
        }

        public ConnectionMultiplexer GetConnection()
        {
            return _connectionMultiplexer;
        }
    }
}
