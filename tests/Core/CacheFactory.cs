using Akavache;
using VelreBex.Cache.EncryptionProvider;
using VelreBex.Cache.Handler;
using VelreBex.Cache.Server;

namespace Tests.Core
{
    internal static class CacheFactory
    {
        /// <summary>
        /// A cache server over an in-memory blob cache, as the library builds it under a test runner.
        /// </summary>
        public static ICacheServer InMemory()
        {
            var cache = new SQLiteEncryptedAkavacheCache(new InMemoryBlobCache(BlobCache.TaskpoolScheduler));
            return new CacheServer(new AkavacheCacheHandler(new PasswordProtectedEncryptionProvider(), cache));
        }
    }
}
