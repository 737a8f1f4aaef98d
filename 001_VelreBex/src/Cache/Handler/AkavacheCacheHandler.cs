/*
 * Saves and loads responses through an Akavache cache for callers of ICacheHandler, such as
 * CacheServer. Setting Path builds that cache. In a unit test runner it is an in-memory blob
 * cache; otherwise it is an encrypted SQLite cache at Path, and Password is forwarded to the
 * encryption provider that the cache uses. Load and Save use raw bytes for IBinaryCacheEntry types
 * and object serialization for all others.
 */
using VelreBex.Cache.EncryptionProvider;
using VelreBex.Exception.Cache;
using VelreBex.Request;
using Splat;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelreBex.Cache.Handler
{
    public class AkavacheCacheHandler : ICacheHandler, IEnableLogger
    {
        private readonly IPasswordProtectedEncryptionProvider encryptionProvider;

        private IAkavacheCache cache;
        /// <summary>
        /// Each set replaces the cache object. With the first two constructors, cache stays null
        /// until Path is set.
        /// </summary>
        public string Path { 
            get => path;
            set
            {
                path = value;
                if (ModeDetector.InUnitTestRunner())
                {
                    cache = new Cache.Handler.SQLiteEncryptedAkavacheCache(new Akavache.InMemoryBlobCache(Akavache.BlobCache.TaskpoolScheduler));
                } 
                else
                {
                    cache = new Cache.Handler.SQLiteEncryptedAkavacheCache(Path, encryptionProvider, Akavache.BlobCache.TaskpoolScheduler);
                }
            }
        }

        private string path;
        public string Password { get => encryptionProvider.Password; set => encryptionProvider.Password = value; }

        public AkavacheCacheHandler() : this(Splat.Locator.Current.GetService<IPasswordProtectedEncryptionProvider>()) {}

        public AkavacheCacheHandler(IPasswordProtectedEncryptionProvider encryptionProvider)
        {
            this.encryptionProvider = encryptionProvider;
        }

        public AkavacheCacheHandler(IPasswordProtectedEncryptionProvider encryptionProvider, IAkavacheCache cache)
        {
            this.encryptionProvider = encryptionProvider;
            this.cache = cache;
        }

        async Task<TResponse> ICacheHandler.Load<TResponse>(string key)
        {
            try
            {
                DateTimeOffset? created;
                // A creation time that cannot be read does not fail the load: created becomes
                // null, and the stored timestamp falls back to the current UTC time.
                try
                {
                    created = await cache.GetCreatedAt(key).ConfigureAwait(false);
                }
                catch
                {
                    created = null;
                }

                TResponse response;
                // Types that implement IBinaryCacheEntry are stored as raw bytes and rebuilt
                // through a new instance made by their parameterless constructor.
                if (typeof(TResponse).GetInterfaces().Contains(typeof(IBinaryCacheEntry)))
                {
                    var array = await cache.GetBinary(key);
                    // Activator needs a public parameterless constructor on TResponse; the empty
                    // instance then fills itself from the stored bytes.
                    response = Activator.CreateInstance<TResponse>();
                    await ((IBinaryCacheEntry)response).FromBinary(array);
                }
                else
                {
                    response = await cache.GetObject<TResponse>(key).ConfigureAwait(false);
                }

                // A response that throws TimestampImmutableException keeps its own timestamp and
                // is still returned.
                try
                {
                    (response as IResponse).StoredTimestamp = created?.UtcDateTime ?? DateTime.UtcNow;
                }
                catch (TimestampImmutableException) { }

                return response;
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                // Only a missing key becomes a NotFound CacheException, which CacheServer turns
                // into null when FailOnNotFound is false; other errors pass through unchanged.
                throw new CacheException(CacheException.ErrorReason.NotFound, e);
            }
        }

        async Task ICacheHandler.Save<TResponse>(TResponse response, string key)
        {
            // This matches Load's choice: IBinaryCacheEntry instances are stored as the bytes from
            // ToBinary, and everything else is stored as a serialized object.
            if(response is IBinaryCacheEntry _response)
            {
                await cache.InsertBinary(key, await _response.ToBinary()).ConfigureAwait(false);
            } else
            {
                await cache.InsertObject(key, response).ConfigureAwait(false);
            }
        }

        async Task ICacheHandler.ClearCache()
        {
            await cache.ClearCache();
        }
    }
}
