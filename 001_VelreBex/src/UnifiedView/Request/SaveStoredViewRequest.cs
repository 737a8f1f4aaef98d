/*
 * Request for the saveStoredView API method, built from a stored view and the id of the list root
 * that holds it. The constructor copies the view's fields into the serialized properties and
 * Base64-encodes ViewContent into View. Responses never come from cache: ConvertFromCache always
 * throws NotCachable, and ProcessResponse does nothing. After a save, SaveConvertedToCache loads
 * the cached Group for RootId, puts the saved item in it and stores the group back.
 */
using System;
using System.Threading.Tasks;
using VelreBex.Cache.Server;
using VelreBex.Exception.Cache;
using VelreBex.Helper;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Request;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Request
{
    public class SaveStoredViewRequest : IApiRequest<SaveStoredViewResponse>, ICacheConverterRequest<SaveStoredViewResponse>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string User { get; set; }
        public string Database { get; set; }
        public string Cube { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string View { get; set; }

        /// <summary>
        /// Set only by the two-argument constructor; without it, CacheKey ends in an empty string
        /// and SaveConvertedToCache returns at once.
        /// </summary>
        private StoredView storedView;

        public SaveStoredViewRequest() { }

        public SaveStoredViewRequest(StoredView storedView, string rootId) : this()
        {
            this.storedView = storedView;
            User = this.storedView.User;
            Database = this.storedView.Database;
            Cube = this.storedView.Cube;
            Description = this.storedView.Description;
            Name = this.storedView.Name;
            View = Base64Converter.Base64Encode(this.storedView.ViewContent);
            RootId = rootId;
        }

        public string Method => "saveStoredView";

        [JsonIgnore]
        public string RootId { get; set; }

        [JsonIgnore]
        public SaveStoredViewResponse EmptyResponseFallback => new SaveStoredViewResponse();

        /// <summary>
        /// For example, ItemId "42" gives "saveStoredView42", and ResourceKey returns the same
        /// string.
        /// </summary>
        [JsonIgnore]
        public string CacheKey => $"{Method}{storedView?.ItemId ?? string.Empty}";

        [JsonIgnore]
        public string ResourceKey => CacheKey;

        /// <summary>
        /// A new list request is built on each access; the read and the write in
        /// SaveConvertedToCache use the same Root and Types, so the group goes back under the key
        /// it was read from.
        /// </summary>
        private RetrieveList RetrieveListRequest => new RetrieveList
        {
            Root = RootId,
            Types = new[] { "reports", "adhocreports", "documents", "storedViews" }
        };

        public Task ProcessResponse(SaveStoredViewResponse response, IServer server)
        {
            return Task.CompletedTask;
        }

        public Task<SaveStoredViewResponse> ConvertFromCache(ICacheServer cache)
        {
            throw new CacheException(CacheException.ErrorReason.NotCachable);
        }

        public async Task SaveConvertedToCache(SaveStoredViewResponse response, ICacheServer cache)
        {
            if (this.storedView is null)
            {
                return;
            }

            var rootGroup = await cache.FetchRequest<Group>(this.RetrieveListRequest, false);
            // An item with the same ItemId is removed and the new one inserted at its index, so an
            // entry at index 3 stays at 3; a new item is appended at the end.
            var itemIndex = rootGroup.Elements.FindIndex((i) => i.ItemId == this.storedView.ItemId);
            if (itemIndex < 0)
            {
                rootGroup.Elements.Add(this.storedView);
            }
            else
            {
                rootGroup.Elements.RemoveAt(itemIndex);
                rootGroup.Elements.Insert(itemIndex, this.storedView);
            }

            await cache.SaveResponse(this.RetrieveListRequest, rootGroup);
        }
    }
}
