/*
 * Keeps an encrypted, per-user record of when each key was cached. Initialize must run first, so
 * that Cache exists. UpdateAsync and DeleteAsync read the record stored under Key through
 * GetAsync, change its CacheDict, and write it back with SaveAsync. Subclasses supply Key, KeyPath
 * and EncryptionKey. Public methods log exceptions as warnings and do not rethrow them.
 */
using VelreBex.Model.Item;
using Splat;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace VelreBex.Cache.ItemCache
{
    public abstract class CacheItemHandler : ICacheItemHandler, IEnableLogger
    {
        protected abstract string KeyPath { get; }
        protected abstract string EncryptionKey { get; }

        protected CacheItemHandler(ItemType itemType) : this()
        {
            ItemType = itemType;
        }

        protected CacheItemHandler() { }

        protected Handler.IAkavacheCache Cache { get; set; }

        protected ItemType ItemType { get; private set; }

        protected abstract string Key { get; }

        public async Task UpdateAsync<TResponse>(ItemType itemType, string key) where TResponse : class, ICacheItem, new()
        {
            try
            {
                // ItemType is set before the read because Key may depend on it, so each item type
                // reads and writes its own record.
                ItemType = itemType;
                ICacheItem cacheItem = await GetAsync<TResponse>();
                // The stamp counts 100-nanosecond ticks in UTC, and updating an existing key
                // overwrites its old stamp.
                cacheItem.CacheDict[key] = DateTime.Now.ToFileTimeUtc();
                await SaveAsync(cacheItem);
                this.Log().Info("Cache the {0}", key);
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e, e.Message);
            }
        }

        public async Task SaveAsync(ICacheItem response)
        {
            try
            {
                await Cache.InsertObject(Key, response);
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e, e.Message);
            }
        }

        public async Task<ICacheItem> GetAsync<TResponse>() where TResponse : class, ICacheItem, new()
        {
            TResponse response;
            try
            {
                response = await Cache.GetObject<TResponse>(Key);
            }
            catch (System.Collections.Generic.KeyNotFoundException e)
            {
                this.Log().Warn(e, e.Message);
                // A missing or unreadable record yields a new empty TResponse, so the first update
                // starts from an empty dictionary.
                response = new TResponse();
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e, e.Message);
                response = new TResponse();
            }

            return response;
        }

        public async Task DeleteAsync<TResponse>(IList<string> keyList) where TResponse : class, ICacheItem, new()
        {
            try
            {
                ICacheItem cacheItem = await GetAsync<TResponse>();
                // Removing a key that is not present does nothing, so unknown keys in keyList are
                // harmless.
                keyList.ForEach(c => cacheItem.CacheDict.Remove(c));
                await SaveAsync(cacheItem);
                this.Log().Info("Delete the {0} from Cache", keyList);
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e, e.Message);
            }
        }

        public void Initialize(string userIdentifier)
        {
            try
            {
                SetCache(userIdentifier);
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e, e.Message);
            }
        }

        private void SetCache(string userIdentifier)
        {
            // In a unit test runner the cache is in memory, so nothing persists and no services
            // are resolved.
            if (ModeDetector.InUnitTestRunner())
            {
                Cache = new Handler.SQLiteEncryptedAkavacheCache(new Akavache.InMemoryBlobCache(Akavache.BlobCache.TaskpoolScheduler));
            }
            else
            {
                this.Log().Info("Set the Cache in {0} path", userIdentifier + "_" + KeyPath);
                // The database name joins the user identifier and KeyPath, so each user and each
                // subclass gets a separate database.
                string path = Locator.Current.GetService<ICacheItemFilesystemHandler>().GetItemCacheDatabasePath(userIdentifier + "_" + KeyPath);
                EncryptionProvider.IPasswordProtectedEncryptionProvider encryptinProvider = Locator.Current.GetService<EncryptionProvider.IPasswordProtectedEncryptionProvider>();
                // The password is set on the resolved provider before that provider is handed to
                // the new cache.
                encryptinProvider.Password = EncryptionKey;
                Cache = new Handler.SQLiteEncryptedAkavacheCache(path, encryptinProvider, Akavache.BlobCache.TaskpoolScheduler);
            }
        }
    }
}
