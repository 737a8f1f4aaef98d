using System;
using Newtonsoft.Json;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// A web report (or frameset), opened in a web view at <see cref="Url"/>.
    /// </summary>
    public class Report : ItemBase
    {
        public Report() : base(ItemType.Report)
        {
        }

        /// <summary>
        /// Absolute URL of the report page.
        /// </summary>
        [JsonProperty]
        public Uri Url { get; private set; }
    }
}
