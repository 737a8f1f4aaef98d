/*
 * Response carrying filter definitions as raw strings, which GetFilters parses into Filter
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreBex.Request;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Model
{
    public class ServerFilterList : IResponse
    {
        public IList<string> ServerFilters { get; set; }

        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; }

        /// <summary>
        /// Builds a new Filter for each string on every call, splitting it at ';' into name and
        /// global flag.
        /// </summary>
        public IList<Filter> GetFilters()
        {
            return ServerFilters.Select(f => new Filter(f)).ToList();
        }
    }
}
