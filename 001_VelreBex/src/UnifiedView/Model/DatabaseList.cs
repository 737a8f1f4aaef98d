/*
 * Response listing database names as strings, with a StoredTimestamp that JSON skips.
 */
using VelreBex.Request;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelreBex.UnifiedView.Model
{
    public class DatabaseList : IResponse
    {
        public IList<string> Databases { get; set; }

        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; }
    }
}
