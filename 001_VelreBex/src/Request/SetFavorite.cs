using System.Threading.Tasks;
using VelreBex.Resource;
using VelreBex.Server;
using VelreBex.Request;
using VelreBex.Cache.Server;
using VelreBex.Model.Item;
using VelreBex.Helper;
using Newtonsoft.Json;
using System.Linq;

namespace VelreBex.Request
{
    /// <summary>
    /// Make an ItemBase a favority or un-favorite it.
    /// </summary>
    public class SetFavorite : IApiRequest<ItemBase>, IRequest<ItemBase>
    {
        /// <summary>
        /// Gets the method.
        /// </summary>
        public string Method { get; } = "setFavorite";

        /// <summary>
        /// Gets an empty response used as faillback when response is empty because of error.
        /// </summary>
        /// <returns>The empty response fallback.</returns>
        [JsonIgnore]
        public ItemBase EmptyResponseFallback
        {
            get
            {
                // Used when the response is empty: the local item is flagged with the requested
                // state and returned, so Item must be set.
                Item.IsFavorite = Favorite;
                return Item;
            }
        }

        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        [JsonIgnore]
        public ItemBase Item { get; set; }

        /// <summary>
        /// Gets the identifier of the report we are making favorite
        /// </summary>
        public string Id
        {
            // Throws if Item has not been set before serialization.
            get { return this.Item.ItemId; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SetFavorite"/> is favorite.
        /// </summary>
        public bool Favorite { get; set; }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <returns>The response.</returns>
        /// <param name="response">Response.</param>
        /// <param name="server">Server.</param>
        public Task ProcessResponse(ItemBase response, IServer server)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Updates the cache.
        /// </summary>
        /// <returns>The cache.</returns>
        /// <param name="server">Server.</param>
        public async Task UpdateCache(IServer server, bool shouldReload)
        {
            // For a remote server, its cache server is updated instead; any other server is tried
            // directly.
            IServer serverToProceed = (server as IRemoteServer)?.CacheServer ?? server;

            if (serverToProceed is ICacheServer cacheServer)
            {
                // The item is read from the cache only, so the change is applied locally without a
                // further remote call.
                var retrieveRequest = new RetrieveItem { ItemId = this.Id, RootId = cacheServer.User.RootId };
                var item = await cacheServer.FetchRequest<Base>(retrieveRequest, false);
                (item as Model.Item.ItemBase).IsFavorite = this.Favorite;

                // Reuses the save path so the item with its new favourite flag replaces its entry
                // in the cached tree.
                var saveRequest = new SaveItemRequest(item, cacheServer.User.RootId);
                var response = new SavedItem
                {
                    ItemId = item.ItemId,
                    TimeStamp = UnixTimestamp.Timestamp(System.DateTime.UtcNow)
                };
				// The response carries the current time as timestamp so the cached tree entry is
				// marked as changed now.
				await cacheServer.SaveResponse<SavedItem>(saveRequest, response);

                var resource = (server as IRemoteServer)?.ItemResource;
                // Reload goes through cache servers only, so the tree is refreshed from local
                // data.
                if (shouldReload && resource != null)
                    await resource.Reload(true,
                          resource.Servers.Where(s => s is ICacheServer).ToArray());
            }
        }
    }
}
