/*
 * Sends a delete request for one adhoc report and, since its result cannot be read back from the
 * cache, edits the cached item list instead. After a response, SaveConvertedToCache loads the root
 * list for RootId from the cache, drops the report from its parent group and writes the list back.
 * Only Method and ItemId reach the JSON payload, because the other members are marked ignored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.ItemCache;
using VelreBex.Cache.Server;
using VelreBex.Exception.Cache;
using VelreBex.Model.Item;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
    public class DeleteItem : IApiRequest<AdhocReport>, ICacheConverterRequest<AdhocReport>
    {
        public string Method { get; } = "deleteItem";
        
        [JsonIgnore]
        public AdhocReport EmptyResponseFallback => Item;
        
        [JsonIgnore]
        public string RootId { get; set; }
        [JsonIgnore]
        public AdhocReport Item { get; set; }
        public string ItemId => Item.ItemId;

        [JsonIgnore]
        public string CacheKey => $"delete-{ItemId}";
        [JsonIgnore]
        public string ResourceKey => CacheKey;

        [JsonIgnore]
        private RetrieveList RetrieveListRequest => new RetrieveList
        {
            Root = RootId,
            Types = new[] { "reports", "adhocreports", "documents", "storedViews" }
        };

        public Task ProcessResponse(AdhocReport response, IServer server)
        {
            return Task.CompletedTask;
        }

        public Task<AdhocReport> ConvertFromCache(ICacheServer cache)
        {
            throw new CacheException(CacheException.ErrorReason.NotCachable);
        }

        public async Task SaveConvertedToCache(AdhocReport response, ICacheServer cache)
        {
            var root = (await ((IServer) cache).FetchRequest(RetrieveListRequest, false)) as Group;
            // The parent is found anywhere in the list by ParentGroupId, but the report is
            // searched for only among that group's direct elements.
            var parent = root?.AllElements.FirstOrDefault(i => i.ItemId == Item.ParentGroupId) as Group;
            if (parent != null)
            {
                // remove the report
                var index = parent.Elements.FindIndex(i => i.ItemId == response.ItemId);
                if (index >= 0)
                    parent.Elements.RemoveAt(index);
            }

            // The list is saved back whenever it was found, even if no entry was removed.
            if (root != null)
            {
                await cache.SaveResponse(RetrieveListRequest, root);
            }
        }
    }
}
