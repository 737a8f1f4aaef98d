/*
 * Holds a map from cache keys to UTC file-time stamps, serialized by Json.NET through the
 * JsonProperty-marked private setter.
 */
using Akavache;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelreBex.Cache.ItemCache
{
    public class CacheItem : ICacheItem
    {
        public CacheItem()
        {
            CacheDict = new Dictionary<string, long>();
        }

        [JsonProperty]
        public Dictionary<string, long> CacheDict {get; private set; }
    }
}
