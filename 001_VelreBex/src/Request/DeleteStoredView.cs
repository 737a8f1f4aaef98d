/*
 * Sends a delete request for a stored view, identified by its Guid within a database and cube, and
 * mirrors the deletion in the cached item list. The root id is kept private and is used only to
 * build the RetrieveList request whose cached result SaveConvertedToCache edits. Reading this
 * request's own result from the cache always fails as not cachable.
 */
using System;
using System.Threading.Tasks;
using VelreBex.Cache.Server;
using VelreBex.Exception.Cache;
using VelreBex.Model.Item;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
    public class DeleteStoredView : IApiRequest<DeleteStoredViewResponse>, ICacheConverterRequest<DeleteStoredViewResponse>
    {
        private string rootId;

        public string Method { get; } = "deleteStoredView";

        public DeleteStoredView(string storedViewId, string database, string cube, string rootId)
        {
            Guid = storedViewId;
            Database = database;
            Cube = cube;
            this.rootId = rootId;
        }

        public string Guid { get; private set; }
        public string Database { get; private set; }
        public string Cube { get; private set; }

        [JsonIgnore]
        public DeleteStoredViewResponse EmptyResponseFallback => new DeleteStoredViewResponse();

        [JsonIgnore]
        public string CacheKey => Method + "-" + Guid;

        [JsonIgnore] 
        public string ResourceKey => CacheKey;

        private RetrieveList RetrieveListRequest => new RetrieveList
        {
            Root = rootId,
            Types = new[] { "reports", "adhocreports", "documents", "storedViews" },
        };

        public Task ProcessResponse(DeleteStoredViewResponse response, IServer server)
        {
            return Task.CompletedTask;
        }
        
        public Task<DeleteStoredViewResponse> ConvertFromCache(ICacheServer cache)
        {
            throw new CacheException(CacheException.ErrorReason.NotCachable);
        }

        public async Task SaveConvertedToCache(DeleteStoredViewResponse response, ICacheServer cache)
        {
            var root = await ((IServer) cache).FetchRequest(RetrieveListRequest, false);
            if (root == null) return;
            // Only direct children of the root list are searched, and the list is written back
            // only when an entry with the view's Guid was removed.
            var index = root.Elements.FindIndex(i => i.ItemId == Guid);
            if (index >= 0)
            {
                root.Elements.RemoveAt(index);
                await cache.SaveResponse(RetrieveListRequest, root);
            }
        }
    }
}
