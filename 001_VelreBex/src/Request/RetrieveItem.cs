/*
 * Fetches a single item with "retrieveItem" but keeps no cache entry of its own. It reads and
 * writes the cached item list of RootId, which covers reports, ad hoc reports, documents and
 * stored views. Reading searches the whole tree. Writing replaces or appends the item in its
 * parent group and then saves the whole list back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.Server;
using VelreBex.Exception.Cache;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	public class RetrieveItem : IApiRequest<Model.Item.Base>, ICacheConverterRequest<Model.Item.Base>
	{
		public string ItemId { get; set; }

        public string RootId { get; set; }

		public string Method { get; } = "retrieveItem";

		public Model.Item.Base EmptyResponseFallback { get; } = null;

		/// <summary>
		/// The item shares the list's cache key, while the resource key is different for each item.
		/// </summary>
		public string CacheKey => RetrieveListRequest.CacheKey;
		public string ResourceKey => Method + "-" + ItemId;

		/// <summary>
		/// A new list request is built on every access. Its cache key is
		/// "retrieveList-&lt;RootId&gt;", or just "retrieveList" when RootId is empty.
		/// </summary>
		private RetrieveList RetrieveListRequest => new RetrieveList { Root = RootId, Types = new string[] { "reports", "adhocreports", "documents", "storedViews" } };

        #region algorithms

        public async Task<Model.Item.Base> ConvertFromCache(ICacheServer cache)
        {
			var root = await cache.FetchRequest(RetrieveListRequest, false);
			var item = root.AllElements.FirstOrDefault(i => i.ItemId == ItemId);
			// If the item is not in the cached list, a NotFound cache error is thrown.
			if (item == null) throw new CacheException(CacheException.ErrorReason.NotFound);
			return item;
        }

		public async Task SaveConvertedToCache(Model.Item.Base response, ICacheServer cache)
        {
			// Update item list
			var root = await cache.FetchRequest(RetrieveListRequest, false);
			// Find the group the item belongs to.
			var parent = root?.AllElements.FirstOrDefault(i => i.ItemId == response.ParentGroupId) as Group;
			// If the parent group is not in the cached list, the item is not added, but the list
			// is still saved.
			if (parent != null)
			{
				var index = parent.Elements.FindIndex(i => i.ItemId == response.ItemId);
				// Check whether the item exists in the cache and then replace or insert.
				if (index >= 0)
				{
					// Removing and then inserting at the same index keeps the item in its original
					// position.
					parent.Elements.RemoveAt(index);
					parent.Elements.Insert(index, response);
				}
				else
				{
					parent.Elements.Add(response);
				}
			}
			await cache.SaveResponse(RetrieveListRequest, root);
        }

        public System.Threading.Tasks.Task ProcessResponse(Model.Item.Base response, IServer server)
        {
            var parentGroupParts = response.ParentGroupId.Split('-');
            // For example, "a-b" has no third part and "a-b-" has an empty one, so both are
            // replaced with RootId, while "a-b-c" is kept.
            if(string.IsNullOrEmpty(parentGroupParts.ElementAtOrDefault(2)))
            {
				// If parent group id isn't valid, point it to the user's root.
				response.ParentGroupId = RootId;
            }
			return System.Threading.Tasks.Task.CompletedTask;
        }

		#endregion
	}
}
