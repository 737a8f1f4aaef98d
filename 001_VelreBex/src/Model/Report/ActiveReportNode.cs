/*
 * Holds one report node read from JSON by Newtonsoft.Json, whose attributed private setters fill
 * these strings while other code only reads them.
 */
using Newtonsoft.Json;

namespace VelreBex.Model.Report
{
    /// <summary>
    /// JSON fields without a matching property are skipped instead of raising an error.
    /// </summary>
    [JsonObject(MissingMemberHandling = MissingMemberHandling.Ignore)]
    public class ActiveReportNode
    {
        /// <summary>
        /// Shows the node by Name alone, so this returns null if the JSON lacked "name".
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        [JsonProperty("group")]
        public string Group { get; private set; }

        [JsonProperty("hierarchy")]
        public string Hierarchy { get; private set; }

        [JsonProperty("node")]
        public string Node { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("path")]
        public string Path { get; private set; }
    }
}
