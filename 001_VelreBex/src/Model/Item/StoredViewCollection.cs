using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VelreBex.Request;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// The stored views of the item list, cached apart from the list.
    /// </summary>
    public class StoredViewCollection : IResponse
    {
        [JsonProperty("StoredViews")]
        private List<StoredView> storedViews = new List<StoredView>();

        [JsonIgnore]
        public IEnumerable<StoredView> StoredViews => this.storedViews;

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Replaces the collection with the stored views among the given items; null empties it.
        /// </summary>
        public void UpdateStoredViews(List<Base> storedViews)
        {
            this.storedViews = storedViews?.OfType<StoredView>().ToList() ?? new List<StoredView>();
        }
    }
}
