/*
 * What the tests share: the Redis server that REDIS_CONFIGURATION names (localhost:6379 when it
 * is not set), and a ranked item to store.
 */
using System;
using WelbeRex.Core.Infrastructure.Domain.ICommon;

namespace WelbeRex.Core.Infrastructure.Redis.Tests
{
    public static class TestRedis
    {
        public static readonly string Configuration = Environment.GetEnvironmentVariable("REDIS_CONFIGURATION") ?? "localhost:6379";
    }

    public record Player(string Name, double Rank) : ISortable;
}
