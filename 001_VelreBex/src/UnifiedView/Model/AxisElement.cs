using System;
using System.Collections.Generic;
using System.Linq;
using Equ;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelreBex.UnifiedView.Model
{
    /// <summary>
    /// AxisElement class.
    /// Describes an element shown at a given axis.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AxisElement : MemberwiseEquatable<AxisElement>
    {
        /// <summary>
        /// Gets or sets the element's id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the element's name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the element's alias.
        /// </summary>
        /// <value>
        /// The alias.
        /// </value>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets the paths of the element.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the type of the element.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public AxisElementType Type { get; set; }

        /// <summary>
        /// Gets or sets the indent.
        /// </summary>
        /// <value>
        /// The indent.
        /// </value>
        public uint Indent { get; set; }

        /// <summary>
        /// Gets or sets the axis.
        /// </summary>
        /// <value>
        /// The axis.
        /// </value>
        [JsonIgnore]
        public AxisType Axis { get; set; }

        /// <summary>
        /// Gets or sets the index of the element.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        [JsonIgnore]
        public uint Index { get; set; }

        /// <summary>
        /// Gets or sets the level of the element.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public int Level { get; set; }

        /// <summary>
        /// Gets or sets the drill state of the element.
        /// </summary>
        /// <value>
        /// The state of the drill.
        /// </value>
        [JsonIgnore]
        public AxisDrillState DrillState { get; set; }

        /// <summary>
        /// Gets or sets whether this element is labeled like the previous.
        /// (Useful in combination with consolidation)
        /// </summary>
        /// <value>
        /// <c>true</c> if same as previous; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty(PropertyName = "sameasprev")]
        public bool SameAsPrevious { get; set; }

        /// <summary>
        /// Gets or sets the position id for the axis.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        [JsonIgnore]
        public string Position { get; set; }

        /// <summary>
        /// Gets or sets the location of the element.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public Location Location { get; set; }

        /// <summary>
        /// Gets or sets additional style format information.
        /// </summary>
        /// <value>
        /// The style format.
        /// </value>
        public object StyleFormat { get; set; }

        /// <summary>
        /// Gets additional style format information as dictionary.
        /// </summary>
        /// <value>
        /// The style format.
        /// </value>
        [JsonIgnore]
        public Dictionary<string, string> StyleFormatDict
        {
            get
            {
                // Only a JSON object (a JToken key/value sequence) yields entries; any other
                // value, including null, gives an empty dictionary. Each value is turned into its
                // JSON text.
                return this.StyleFormat is IEnumerable<KeyValuePair<string, JToken>> items
                    ? items.ToDictionary((c) => c.Key, (d) => d.Value.ToString())
                    : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the subset this element belongs to.
        /// </summary>
        /// <value>
        /// The subset unique identifier.
        /// </value>
        [JsonIgnore]
        public string SubsetId { get; set; }
    }
}
