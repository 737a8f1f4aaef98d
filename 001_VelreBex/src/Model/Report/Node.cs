using System;
using Newtonsoft.Json;
using VelreBex.Request;

namespace VelreBex.Model.Report
{
    /// <summary>
    /// A node of the report tree, named by its group, hierarchy and node id (reply of getReferenceNode).
    /// </summary>
    public class Node : IResponse
    {
        [JsonProperty("group")]
        public string Group { get; set; }

        [JsonProperty("hierarchy")]
        public string Hierarchy { get; set; }

        [JsonProperty("node")]
        public string NodeId { get; set; }

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
