/*
 * Fetches a single stored view with "retrieveStoredView". The stored view is kept inside the
 * cached item list of RootId rather than under its own key. Reading accepts only items that are
 * StoredView instances. Writing attaches the view directly to the root level, replacing an
 * existing copy in place or appending a new one, and then saves the whole list.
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
    public class RetrieveStoredView : IApiRequest<Model.Item.Base>, ICacheConverterRequest<Model.Item.Base>
    {
        public string StoredViewId { get; set; }

        /// <summary>
        /// RootId is used only to find the cached list and is never sent to the server.
        /// </summary>
        [JsonIgnore]
        public string RootId { get; set; }

        public string Method { get; } = "retrieveStoredView";

        [JsonIgnore]
        public Model.Item.Base EmptyResponseFallback => null;

        [JsonIgnore]
        public string CacheKey => RetrieveListRequest.CacheKey;
        [JsonIgnore]
        public string ResourceKey => Method + "-" + StoredViewId;

        private RetrieveList RetrieveListRequest => new RetrieveList { Root = RootId, Types = new string[] { "reports", "adhocreports", "documents", "storedViews" } };

        public System.Threading.Tasks.Task ProcessResponse(Model.Item.Base response, IServer server)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public async Task<Model.Item.Base> ConvertFromCache(ICacheServer cache)
        {
            var root = await cache.FetchRequest(RetrieveListRequest, false);
            var item = root.AllElements.FirstOrDefault(i => i.ItemId == StoredViewId);
            // An item with a matching id that is not a stored view is treated as not found.
            if (item == null || item as StoredView == null) throw new CacheException(CacheException.ErrorReason.NotFound);
            return item;
        }

        public async System.Threading.Tasks.Task SaveConvertedToCache(Model.Item.Base response, ICacheServer cache)
        {
            // The view's parent is set to the root first, so cached views always hang directly
            // under the root group.
            response.ParentGroupId = RootId;

            var root = await cache.FetchRequest(RetrieveListRequest, false);
            // When no list is cached, the view is not saved.
            if (root == null) return;
            // Updated cached item from root's elements. First, get index of response in root's element list
            var index = root.Elements.FindIndex(i => i.ItemId == response.ItemId);
            // Check whether the item exists in the cache and then replace or insert.
            if (index >= 0)
            {
                // Removing and then inserting at the same index keeps the existing view's
                // position.
                root.Elements.RemoveAt(index);
                root.Elements.Insert(index, response);
            }
            else
            {
                // A view that is not yet cached goes at the end of the root's elements.
                root.Elements.Add(response);
            }

            await cache.SaveResponse(RetrieveListRequest, root);
        }
    }
}
