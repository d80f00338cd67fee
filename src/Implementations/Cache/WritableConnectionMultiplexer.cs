/*
 * Opens one Redis connection to the write endpoint from a connection string, synchronously in the
 * constructor, and returns that same connection each time, for WritableSortedCache to take its
 * database from.
 */
using StackExchange.Redis;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;

namespace WelbeRex.Core.Infrastructure.Redis.Implementations.Cache
{
    public class WritableConnectionMultiplexer : IWritableConnectionMultiplexer
    {
        private readonly ConnectionMultiplexer _connectionMultiplexer;
        public WritableConnectionMultiplexer(string connectionString)
        {
            _connectionMultiplexer = ConnectionMultiplexer.Connect(connectionString);
        }
        
        public ConnectionMultiplexer GetConnection()
        {
            return _connectionMultiplexer;
        }
    }
}
