/*
 * Example of the library in use: caches objects through DistributedCacheHelper and pages ranked
 * items through both sorted-set caches, on the Redis server that the first argument names
 * (localhost:6379 when none is given).
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using WelbeRex.Core.Infrastructure.Domain.ICommon;
using WelbeRex.Core.Infrastructure.Redis.Contracts.ICache;
using WelbeRex.Core.Infrastructure.Redis.Extensions;
using WelbeRex.Core.Infrastructure.Redis.Implementations.Cache;

// The first command-line argument is the Redis configuration string, and a local server on the
// default port is used when no argument is given.
var configuration = args.Length > 0 ? args[0] : "localhost:6379";
// Both distributed caches get the same configuration, so the helper reads back from the server it
// writes to; the using declaration disposes the provider when the program ends.
using var provider = new ServiceCollection()
    .AddLogging(logging => logging.AddConsole())
    .AddWritableDistributedRedisCache(options => options.Configuration = configuration)
    .AddReadonlyDistributedRedisCache(options => options.Configuration = configuration)
    .AddSingleton<IDistributedCacheHelper, DistributedCacheHelper>()
    .BuildServiceProvider();
var cache = provider.GetRequiredService<IDistributedCacheHelper>();
// The logger factory supplies loggers for the sorted-set caches, which are built by hand below
// rather than taken from the provider.
var loggers = provider.GetRequiredService<ILoggerFactory>();

await cache.SetKeyAsync("example:player", new Player("ada", 1));
Console.WriteLine($"GetKeyAsync: {await cache.GetKeyAsync<Player>("example:player")}");
// The loader runs only when the key is missing, and its result is stored and returned.
Console.WriteLine($"GetOrSetKeyAsync: {await cache.GetOrSetKeyAsync("example:loaded", () => Task.FromResult(new Player("loaded", 2)))}");
await cache.RemoveKeyAsync("example:player");
// After the removal the read gives null, so "miss" is printed; the cast to object lets a Player
// and a string share the ?? expression.
Console.WriteLine($"GetKeyAsync after RemoveKeyAsync: {await cache.GetKeyAsync<Player>("example:player") ?? (object)"miss"}");

// The players are listed out of rank order to show that the sorted set orders them by Rank.
var players = new List<Player> { new("carol", 3), new("alice", 1), new("bob", 2) };
var writable = new WritableSortedCache(new WritableConnectionMultiplexer(configuration), loggers.CreateLogger<WritableSortedCache>());
await writable.SetKeyAsync("example:board", players);
var reader = new ReadonlySortedCache(new ReadonlyConnectionMultiplexer(configuration));
// Start 0 with 2 items pages the first two by ascending rank: alice (1) and bob (2).
Console.WriteLine($"ReadonlySortedCache page: {string.Join(", ", await reader.GetRangeAsync<Player>("example:board", 0, 2))}");

var repository = new CacheSortedRepository(await ConnectionMultiplexer.ConnectAsync(configuration), loggers.CreateLogger<CacheSortedRepository>());
// SetKeyAsync takes a list of ISortable, and List<Player> does not convert to that type, so each
// player is cast into a new list.
await repository.SetKeyAsync("example:repository", players.ConvertAll<ISortable>(player => player));
Console.WriteLine($"CacheSortedRepository page: {string.Join(", ", await repository.GetRangeAsync<Player>("example:repository", 0, 2))}");

/// <summary>
/// The record's generated ToString prints both Name and Rank, and Rank becomes the item's score in
/// the sorted set.
/// </summary>
public record Player(string Name, double Rank) : ISortable;
