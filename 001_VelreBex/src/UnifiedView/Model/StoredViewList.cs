/*
 * Response wrapping stored views, read from JSON "views"; StoredTimestamp is not serialized, and
 * lists compare member by member.
 */
using System;
using System.Collections.Generic;
using Equ;
using VelreBex.Request;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    public class StoredViewList : MemberwiseEquatable<StoredViewList>, IResponse
    {
        [JsonProperty("views")]
        public IList<StoredView> StoredViews { get; set; }

        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; }
    }
}
