using System;
using System.Linq;
using VelreBex.Cache.Server;
using VelreBex.Exception.Cache;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	public class RenameItem : IApiRequest<Model.Item.Base>
	{
		public string Method { get; } = "renameItem";

		[JsonIgnore]
		public Model.Item.Base Item { get; set; }

		/// <summary>
		/// Serialized as the item id; throws if Item is unset when the request is sent.
		/// </summary>
		public string ItemId => Item.ItemId;

		public string NewName { get; set; }

		[JsonIgnore]
		public Model.Item.Base EmptyResponseFallback
        {
			// The getter changes Item's name as a side effect, so an empty server reply still
			// returns the renamed item.
			get
            {
				Item.Name = NewName;
				return Item;
            }
        }

        public System.Threading.Tasks.Task ProcessResponse(Model.Item.Base response, IServer server)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

		/// <summary>
		/// Does nothing unless the serving server is an ICacheServer; shouldReload only controls
		/// the list reload.
		/// </summary>
		public async System.Threading.Tasks.Task UpdateCache(IServer server, bool shouldReload)
        {
			// Get the server that is serving the item. Cache server primarily, the given server otherwise.
			var mirror = (server as IRemoteServer)?.CacheServer ?? server;

			// If it is a cache server, we can update its cache.
			var cache = mirror as ICacheServer;
			if(cache != null)
            {
				// Fetches through the cache without reloading, so the rename applies to the cached
				// copy.
				var retrieveRequest = new RetrieveItem() { ItemId = ItemId, RootId = cache.User.RootId };
				var item = await cache.FetchRequest(retrieveRequest, false);

				// Change item name to new name
				item.Name = NewName;

				// We could save the updated item into the cache as the response of a RetrieveItem request, but we'd have
				// to update the parent group as well so we should use the dedicated SaveItemRequest for convenience.
				// We fake a response in the correct format for updating the cache.
				var saveRequest = new SaveItemRequest(item, cache.User.RootId);
				// Timestamped now so the saved entry counts as newer than earlier cached data.
				var saveResponse = new SavedItem() { ItemId = item.ItemId, TimeStamp = UnixTimestamp.Timestamp(DateTime.UtcNow) };
				await cache.SaveResponse(saveRequest, saveResponse);

				// Reload item list so the UI gets immediately updated.
				var resource = (server as IRemoteServer)?.ItemResource;
				if (shouldReload && resource != null)
				{
					// Only cache servers are reloaded, so the UI refresh does not hit the network.
					await resource.Reload(true, resource.Servers.Where(s => s is ICacheServer).ToArray());
				}
			}
        }
	}
}
