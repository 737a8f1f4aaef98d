/*
 * Tests the cache layer in three parts. A CacheServer, used as an IServer, answers from responses
 * saved to it. An encrypted SQLite cache opens only with the password it was written with. A
 * Resource reports each state change when it reloads through the cache. Each test builds its own
 * cache, in memory or in a uniquely named temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Akavache;
using Newtonsoft.Json;
using Splat;
using VelreBex.Cache.EncryptionProvider;
using VelreBex.Cache.Handler;
using VelreBex.Cache.Server;
using VelreBex.Exception.Cache;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Server;
using Xunit;

namespace Tests.Core
{
    public class CacheTests
    {
        /// <summary>
        /// Builds UserRights from JSON with the given Write and DimensionRight 2. A bool prints as
        /// True or False, so it is lowercased to form a JSON literal.
        /// </summary>
        private static UserRights Rights(bool write) => JsonConvert.DeserializeObject<UserRights>($"{{\"Write\":{write.ToString().ToLowerInvariant()},\"DimensionRight\":2}}");

        [Fact]
        public async Task CacheServerAnswersHitsAndMisses()
        {
            var cache = CacheFactory.InMemory();
            // The same cache seen as an IServer, so reads take the path callers use for any
            // server.
            IServer server = cache;
            await cache.SaveResponse(new UserRightsRequest(), Rights(true));

            var hit = await server.FetchRequest(new UserRightsRequest());
            Assert.True(hit.Write);
            Assert.Equal(2, hit.DimensionRight);

            // A request never saved fails as NotFound, while RenameItem fails as NotCachable, so
            // not every request type can be cached.
            var miss = await Assert.ThrowsAsync<CacheException>(() => server.FetchRequest(new RetrieveList { Root = "G-H-root", Types = new[] { "reports" } }));
            Assert.Equal(CacheException.ErrorReason.NotFound, miss.Reason);
            var notCachable = await Assert.ThrowsAsync<CacheException>(() => server.FetchRequest(new RenameItem()));
            Assert.Equal(CacheException.ErrorReason.NotCachable, notCachable.Reason);

            // A preview image is cached as its bytes and read back through the registered loader.
            VelreBex.VelreBex.Init();
            var preview = new PreviewImageRequest { Item = new Document { ItemId = "G-H-d1" } };
            await cache.SaveResponse(preview, new PreviewImage { Image = await new PlatformBitmapLoader().Load(new MemoryStream(new byte[] { 1, 2, 3 }), null, null) });
            var bytes = new MemoryStream();
            // Whatever format is asked for, the test expects exactly the three bytes that were
            // loaded.
            await (await server.FetchRequest(preview)).Image.Save(CompressedBitmapFormat.Png, 1f, bytes);
            Assert.Equal(new byte[] { 1, 2, 3 }, bytes.ToArray());

            // In front of a remote server a miss is answered with null, so the remote one is asked.
            cache.FailOnNotFound = false;
            Assert.Null(await server.FetchRequest(new RetrieveList { Root = "G-H-root", Types = new[] { "reports" } }));
        }

        [Fact]
        public async Task EncryptedCacheReadsOnlyWithItsPassword()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // Each call builds a new handler and cache over the same file with its own password,
            // so each read is a fresh open of the stored data.
            ICacheHandler Open(string password) => new AkavacheCacheHandler(
                new PasswordProtectedEncryptionProvider { Password = password },
                new SQLiteEncryptedAkavacheCache(path, new PasswordProtectedEncryptionProvider { Password = password }, BlobCache.TaskpoolScheduler));

            await Open("secret").Save(Rights(true), "rights");

            Assert.True((await Open("secret").Load<UserRights>("rights")).Write);
            // With the wrong password, any exception counts as a failure to read.
            await Assert.ThrowsAnyAsync<System.Exception>(() => Open("wrong").Load<UserRights>("rights"));
            // The right password with an absent key fails as NotFound, not as a decryption error.
            var missing = await Assert.ThrowsAsync<CacheException>(() => Open("secret").Load<UserRights>("other"));
            Assert.Equal(CacheException.ErrorReason.NotFound, missing.Reason);
            File.Delete(path);
        }

        [Fact]
        public async Task ResourceReloadReportsItsStates()
        {
            var cache = CacheFactory.InMemory();
            // Auto reload is off, so only explicit Reload calls run, and the only server is the
            // empty cache.
            var resource = new Resource<UserRights> { AutoReloadEnabled = false, Request = new UserRightsRequest(), Servers = new IServer[] { cache } };
            var states = new List<State>();
            resource.OnChange += (sender, update) => states.Add(update.New.State);

            // The cache holds nothing yet, so the first reload ends Failed with a NotFound error.
            await resource.Reload(true);
            Assert.Equal(State.Failed, resource.ContentState.State);
            Assert.Equal(CacheException.ErrorReason.NotFound, Assert.IsType<CacheException>(resource.ContentState.Exception).Reason);

            await cache.SaveResponse(new UserRightsRequest(), Rights(true));
            // The second reload also names the cache as its server, and by now a response is saved
            // there.
            await resource.Reload(true, cache);
            // Inital, Loading and Failed come from the first reload. Loading, Loading and Finished
            // come from the second, which clears the earlier exception.
            Assert.Equal(new[] { State.Inital, State.Loading, State.Failed, State.Loading, State.Loading, State.Finished }, states);
            Assert.Null(resource.ContentState.Exception);
            Assert.True(resource.ContentState.Content.Write);
        }
    }
}
