/*
 * Per-user item cache operations: it is initialized with a user identifier and then updated,
 * saved, read or pruned by key lists. The operations are typed by ICacheItem implementations that
 * can be constructed with new().
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelreBex.Model.Item;
using VelreBex.Server.User;

namespace VelreBex.Cache.ItemCache
{
    public interface ICacheItemHandler
    {
        Task UpdateAsync<TResponse>(ItemType itemType, string key) where TResponse : class, ICacheItem, new();

        Task SaveAsync(ICacheItem response);

        Task<ICacheItem> GetAsync<TResponse>() where TResponse : class, ICacheItem, new();

        Task DeleteAsync<TResponse>(IList<string> keyList) where TResponse : class, ICacheItem, new();

        void Initialize(string userIdentifier);
    }
}
