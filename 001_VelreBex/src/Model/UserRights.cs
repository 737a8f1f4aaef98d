using System;
using Newtonsoft.Json;
using VelreBex.Request;

namespace VelreBex.Model
{
    /// <summary>
    /// Rights of the logged-in user (reply of retrieveUserRights).
    /// </summary>
    public class UserRights : IResponse
    {
        /// <summary>
        /// Whether the user may save and change reports and views.
        /// </summary>
        [JsonProperty]
        public bool Write { get; private set; }

        /// <summary>
        /// Right level on dimensions; 2 and more allow renaming, duplicating and deleting.
        /// </summary>
        [JsonProperty]
        public int DimensionRight { get; private set; }

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
