using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VelreBex.Server;
using VelreBex.Resource;
using VelreBex.Cache.Server;
using VelreBex.Helper;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.UnifiedView;
using VelreBex.Exception.Cache;

namespace VelreBex.Request
{
    /// <summary>
    /// Save new adhoc report, copy/filter report or update an existing stored view report.
    ///
    /// Example of the response:
    /// {
    ///     "Data": {
    ///         "ItemId": "id_of_the_saved_item"
    ///     },
    ///     "Meta": {
    ///         "Code": 200,
    ///         "Message": "success."
    ///     }
    /// }
    /// </summary>
    /// <remarks>
    /// The report is saved into the system if:
    ///  - new report is been saved then <see cref="ItemId"/> and its <see cref="ItemType"/> should be null and empty.
    ///    In the case of being filtered from copy then <see cref="ItemId"/> should represent the id of the report we want to filter
    ///    and the <see cref="ItemType"/> represents the item type of the report we want to filter.
    ///  - updating an stored view then <see cref="ItemId"/> contains the id of the report we want to save and
    ///    the <see cref="ItemType"/> represents the item type of the report we want to save.
    /// </remarks>
    public class SaveItemRequest : IApiRequest<SavedItem>, IRequest<SavedItem>, ICacheConverterRequest<SavedItem>, ICacheRequest<SavedItem>
    {
        /// <summary>
        /// Gets the method.
        /// </summary>
        public string Method { get; } = "saveItem";

        /// <summary>
        /// Gets the time stamp of the request.
        /// </summary>
        public long TimeStamp { get; } = UnixTimestamp.Timestamp(DateTime.UtcNow);

        /// <summary>
        /// Gets an empty response used as faillback when response is empty because of error.
        /// </summary>
        /// <returns>The empty response fallback.</returns>
        [JsonIgnore]
        public SavedItem EmptyResponseFallback { get; } = null;

        /// <summary>
        /// The root ID.
        /// </summary>
        private String rootId;

        /// <summary>
        /// The report.
        /// </summary>
        private Base report;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelreBex.Request.SaveItemRequest"/> class.
        /// </summary>
        /// <param name="report">Report.</param>
        /// <param name="rootId">Root ID.</param>
        public SaveItemRequest(AdhocReport report, string rootId)
        {
            // The report is kept so SaveConvertedToCache can write the server-assigned id into it
            // and place it in the cached tree.
            this.rootId = rootId;
            this.report = report;

            // Copies the report's fields onto the request so they are serialized as the save
            // payload; Tags, preview image and favourite are taken only from an AdhocReport.
            this.Name = report.Name;
            this.ItemId = report.ItemId;
            this.Tags = report.Tags;
            this.PreviewImageUrl = report.PreviewImageUrl;
            this.ItemType = report.ItemType;
            this.IsFavorite = report.IsFavorite;
            this.ParentGroupId = report.ParentGroupId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:VelreBex.Request.SaveItemRequest"/> class.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <param name="rootId">Root ID.</param>
        public SaveItemRequest(Base item, string rootId)
        {
            // Only the name, id, type and parent group are copied here, so Tags and
            // PreviewImageUrl stay null and IsFavorite stays false.
            this.report = item;
            this.rootId = rootId;

            this.Name = item.Name;
            this.ItemId = item.ItemId;
            this.ItemType = item.ItemType;
            this.ParentGroupId = item.ParentGroupId;
        }

        /// <summary>
        /// Parameterless form leaves rootId and report null, so SaveConvertedToCache skips the
        /// cached tree update.
        /// </summary>
        public SaveItemRequest() : base() { }

        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        /// <remarks>
        /// This is the display name of the report in the server.
        /// </remarks>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the item.
        /// </summary>
        /// <remarks>
        /// An empty Id means that we are saving an new report (we don't have an item yet).
        /// Non-empty Id means that we are filtering from an already existent report.
        /// Id of an already existent stored view to save it through stored views API.
        /// </remarks>
        public String ItemId { get; set; }

        /// <summary>
        /// Gets the XML view of values given by Unified View
        /// </summary>
        /// <value>The view content.</value>
        public String ViewContent
        {
            get
            {
                // UnifiedView must be set before serialization reads this property, otherwise the
                // getter throws.
                string xmlString = UnifiedView.ToXml(false);
                // The XML is sent as Base64 of its UTF-8 bytes, for example "<a/>" becomes
                // "PGEvPg==".
                byte[] utf8stringAsBytes = Encoding.UTF8.GetBytes(xmlString);
                return Convert.ToBase64String(utf8stringAsBytes);
            }
        }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        public String[] Tags { get; set; }

        /// <summary>
        /// Gets or sets the preview image url.
        /// </summary>
        /// <remarks>
        /// It can be the full URL (with http:// and hostname) or the path inside Be server of the preview image.
        /// </remarks>
        public Uri PreviewImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the type of the item.
        /// </summary>
        /// <remarks>
        /// Item type of the report we are saving. Valid values are specified in ItemType enum.
        /// </remarks>
        [JsonConverter(typeof(StringEnumConverter))]
        public ItemType ItemType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:VelreBex.Request.SaveItemRequest"/> is favorite.
        /// </summary>
        public Boolean IsFavorite { get; set; }

        /// <summary>
        /// Gets or sets the parent group identifier.
        /// </summary>
        /// <remarks>
        /// Group where we are saving the report. This should be a valid item id of a report group.
        /// </remarks>
        public String ParentGroupId { get; set; }

        /// <summary>
        /// Gets or sets the unified view.
        /// </summary>
        /// <value>The unified view.</value>
        [JsonIgnore]
        public IUnifiedView UnifiedView { get; set; }

        /// <summary>
        /// Gets the cache key.
        /// </summary>
        /// <value>The cache key.</value>
        public string CacheKey
        {
            get
            {
                // The save shares the cache key of the item list for the same root, so a saved
                // response lands on the cached tree rather than on an entry of its own.
                return RetrieveListRequest.CacheKey;
            }
        }

        /// <summary>
        /// Gets the resource key.
        /// </summary>
        /// <value>The resource key.</value>
        public string ResourceKey { get
            {
                // Example: saving item "42" gives the key "saveItem-42"; a new report with a null
                // id gives "saveItem-".
                return this.Method + "-" + this.ItemId;
            }
        }

        /// <summary>
        /// Retrieve List
        /// </summary>
        /// <remarks>
        /// Is needed to update caching tree because we can add some childs.
        /// </remarks>
        private RetrieveList RetrieveListRequest
        {
            get
            {
                // A new request is built on every access, each with the same root and types, so
                // the key used to fetch and to save the tree matches.
                RetrieveList request = new RetrieveList();
                request.Root = this.rootId;
                request.Types = new String[] { "reports", "adhocreports", "documents", "storedViews" };
                return request;
            }
        }

        /// <summary>
        /// Converts the response from cache.
        /// </summary>
        /// <returns>The from cache.</returns>
        /// <param name="cache">Cache.</param>
        public Task<SavedItem> ConvertFromCache(ICacheServer cache)
        {
            // A save is never answered from the cache; callers get a CacheException marked
            // NotCachable.
            throw new CacheException(CacheException.ErrorReason.NotCachable);
        }

        /// <summary>
        /// Saves the converted to cache.
        /// </summary>
        /// <returns>The converted to cache.</returns>
        /// <param name="response">Response.</param>
        /// <param name="cache">Cache.</param>
        public async Task SaveConvertedToCache(SavedItem response, ICacheServer cache)
        {
            // Faking cache to update caching tree
            if (this.report != null)
            {
                // The id from the server replaces the local one, so a new report gets its real id
                // before it is placed in the tree.
                this.report.ItemId = response.ItemId;
                // When the server sends no timestamp, the time this request was created is used.
                this.report.Timestamp = response.TimeStamp ?? this.TimeStamp;

                // treeRoot may be null when no tree is cached yet; the null-conditional then
                // leaves group null.
                Group treeRoot = await cache.FetchRequest<Group>(this.RetrieveListRequest, false);
                // The parent is searched across all elements of the tree, not only the root's
                // direct children.
                Group group = treeRoot?.AllElements.FirstOrDefault(i => i.ItemId == this.report.ParentGroupId) as Group;

                // updating child in parent, if parent switched and create new child, else replace child in parent
                if (group != null)
                {
                    // Matching on the returned id keeps an updated item at its old position
                    // instead of adding a duplicate.
                    int index = group.Elements.FindIndex(i => i.ItemId == response.ItemId);
                    if (index < 0)
                        group.Elements.Add(this.report);
                    else
                    {
                        // Remove then insert at the same index replaces the child while keeping
                        // sibling order.
                        group.Elements.RemoveAt(index);
                        group.Elements.Insert(index, this.report);
                    }
                }

				// The tree is written back even when no parent group was found, and even when
				// treeRoot is null.
				await cache.SaveResponse(this.RetrieveListRequest, treeRoot);
			}
        }

        /// <summary>
        /// Processes the response.
        /// </summary>
        /// <returns>The response.</returns>
        /// <param name="response">Response.</param>
        /// <param name="server">Server.</param>
        public Task ProcessResponse(SavedItem response, IServer server)
        {
            return Task.CompletedTask;
        }
    }
}
