using System;
using VelreBex.Request;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// Reply of saveItem: the id the server gave the item and its change time.
    /// </summary>
    public class SavedItem : IResponse
    {
        public string ItemId { get; set; }

        /// <summary>
        /// Unix time (seconds) of the save, when the server sends one.
        /// </summary>
        public long? TimeStamp { get; set; }

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
