using System;
using Newtonsoft.Json;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// A file on the server, or a link when its mime type is "application/internet-shortcut".
    /// </summary>
    public class Document : ItemBase
    {
        public Document() : base(ItemType.Document)
        {
        }

        /// <summary>
        /// Mime type of the file, e.g. "application/pdf".
        /// </summary>
        [JsonProperty]
        public string MimeType { get; private set; }

        /// <summary>
        /// Server path of the file, or the page a link or HTML document opens.
        /// </summary>
        [JsonProperty]
        public Uri Url { get; private set; }
    }
}
