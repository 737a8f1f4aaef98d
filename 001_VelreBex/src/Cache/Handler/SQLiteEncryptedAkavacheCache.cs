/*
 * Adapts Akavache's secure blob cache, whose calls return observables, to the task-based
 * IAkavacheCache contract. It holds one cache instance for its lifetime, and each method awaits
 * the matching Akavache call. Awaiting an observable completes with its last value or rethrows its
 * error. One constructor builds an SQLite-backed encrypted cache from a path, an encryption
 * provider and a scheduler; the other wraps an existing secure cache.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;

namespace VelreBex.Cache.Handler
{
    public class SQLiteEncryptedAkavacheCache : IAkavacheCache
    {
        private readonly ISecureBlobCache blobCache;

        /// <summary>
        /// The encryption provider transforms the blobs written to and read from the SQLite file,
        /// so its password must match the one used when the data was stored.
        /// </summary>
        public SQLiteEncryptedAkavacheCache(string path, IEncryptionProvider encryptionProvider, System.Reactive.Concurrency.IScheduler scheduler)
        {
            blobCache = new SQLiteEncryptedBlobCache(path, encryptionProvider, scheduler);
        }

        /// <summary>
        /// Accepts any secure blob cache, so the storage behind it can be swapped without changing
        /// callers.
        /// </summary>
        public SQLiteEncryptedAkavacheCache(ISecureBlobCache cache)
        {
            blobCache = cache;
        }

        public async Task<DateTimeOffset?> GetCreatedAt(string key)
        {
            return await blobCache.GetCreatedAt(key);
        }

        public async Task<TValue> GetObject<TValue>(string key)
        {
            return await blobCache.GetObject<TValue>(key);
        }

        public async Task InsertObject<TValue>(string key, TValue value)
        {
            await blobCache.InsertObject(key, value);
        }

        public async Task InsertBinary(string key, byte[] value)
        {
            await blobCache.Insert(key, value);
        }

        public async Task<byte[]> GetBinary(string key)
        {
            return await blobCache.Get(key);
        }

        public async Task ClearCache()
        {
            // InvalidateAll removes every entry in this cache.
            await blobCache.InvalidateAll();
        }

        public async Task<IEnumerable<TValue>> GetAllObjects<TValue>()
        {
            return await blobCache.GetAllObjects<TValue>();
        }

        public async Task DeleteObject(string key)
        {
            await blobCache.Invalidate(key);
        }

        /// <summary>
        /// Existence is tested by reading and deserializing the entry as TValue. A
        /// KeyNotFoundException means the key is absent and gives false; any other failure, such as
        /// a decryption or deserialization error, propagates to the caller.
        /// </summary>
        public async Task<bool> ObjectExists<TValue>(string key)
        {
            try
            {
                await blobCache.GetObject<TValue>(key);
                return true;
            }
            catch (KeyNotFoundException) { }

            return false;
        }
    }
}
