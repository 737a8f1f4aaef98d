/*
 * Exposes a string-keyed dictionary of long values for item caching.
 */
using System.Collections.Generic;

namespace VelreBex.Cache.ItemCache
{
    public interface ICacheItem
    {
        Dictionary<string, long> CacheDict { get; }
    }
}
