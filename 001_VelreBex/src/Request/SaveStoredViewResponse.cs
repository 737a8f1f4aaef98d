using Newtonsoft.Json;
using System;

namespace VelreBex.Request
{
    /// <summary>
    /// Save stored view response.
    /// I added this class to save the timestamp of Save stored view request.
    /// It's similar to a not stored view request, however for cache we need an stored timestamp and this class is
    /// not stored on database like other responses.
    /// </summary>
    public class SaveStoredViewResponse: IResponse
    {
        /// <summary>
        /// Not serialized; the value is set on creation, so it records when this response object
        /// was made.
        /// </summary>
        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
