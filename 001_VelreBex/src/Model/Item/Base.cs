using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VelreBex.Exception.Cache;
using VelreBex.Request;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// An entry of the item tree sent by retrieveList and retrieveItem. The concrete kind is picked by
    /// <see cref="ItemType"/> when the tree is read (see <see cref="ItemConverter"/>).
    /// </summary>
    [JsonConverter(typeof(ItemConverter))]
    public abstract class Base : IResponse
    {
        /// <summary>
        /// Time the item was stored on this device; kept in the cache with the item.
        /// </summary>
        [JsonProperty("StoredTimestamp")]
        private DateTime storedTimestamp;

        protected Base(ItemType itemType)
        {
            this.ItemType = itemType;
        }

        /// <summary>
        /// Id of the item, "group-hierarchy-node" for server items, the view guid for stored views.
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Display name of the item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Id of the group holding the item.
        /// </summary>
        public string ParentGroupId { get; set; }

        /// <summary>
        /// Kind of the item, sent as its EnumMember name (e.g. "adhocreport").
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ItemType ItemType { get; protected set; }

        /// <summary>
        /// Unix time (seconds) of the last change the server knows of, or null when it sent none.
        /// </summary>
        public long? Timestamp { get; set; }

        /// <summary>
        /// The server's change time when the item has a <see cref="Timestamp"/>, otherwise the time
        /// it was stored on this device. An item with a server timestamp keeps it: setting this then
        /// throws <see cref="TimestampImmutableException"/>.
        /// </summary>
        [JsonIgnore]
        public DateTime StoredTimestamp
        {
            get => this.Timestamp.HasValue ? DateTimeOffset.FromUnixTimeSeconds(this.Timestamp.Value).UtcDateTime : this.storedTimestamp;
            set
            {
                if (this.Timestamp.HasValue)
                {
                    throw new TimestampImmutableException();
                }

                this.storedTimestamp = value;
            }
        }
    }
}
