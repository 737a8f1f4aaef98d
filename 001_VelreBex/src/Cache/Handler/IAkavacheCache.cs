/*
 * Task-based contract over a key-value blob cache covering typed objects, raw bytes, deletion,
 * existence checks, creation times and clearing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelreBex.Cache.Handler
{
    public interface IAkavacheCache
    {
        Task InsertObject<TValue>(string key, TValue value);

        Task InsertBinary(string key, byte[] value);

        Task<TValue> GetObject<TValue>(string key);

        Task<byte[]> GetBinary(string key);

        Task<IEnumerable<TValue>> GetAllObjects<TValue>();

        Task DeleteObject(string key);

        /// <summary>
        /// The type argument matters because existence is tested through a typed read.
        /// </summary>
        Task<bool> ObjectExists<TValue>(string key);

        Task<DateTimeOffset?> GetCreatedAt(string key);

        Task ClearCache();
    }
}
