/*
 * Stand-in for the AsyncEnumerator package's Dasync.Collections, which the NuGet registry here
 * does not serve: only the ParallelForEachAsync that the sorted-set caches call. It runs the item
 * actions concurrently through Parallel.ForEachAsync, and a failing action faults the returned
 * task, so the failure reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    public static class ParallelForEachExtensions
    {
        public static Task ParallelForEachAsync<T>(this IEnumerable<T> collection, Func<T, Task> asyncItemAction)
        {
            return Parallel.ForEachAsync(collection, async (item, _) => await asyncItemAction(item));
        }
    }
}
