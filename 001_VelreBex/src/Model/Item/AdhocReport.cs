using Newtonsoft.Json;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// A report over a view of a cube; its view XML travels Base64 encoded.
    /// </summary>
    public class AdhocReport : ItemBase
    {
        public AdhocReport() : base(ItemType.AdhocReport)
        {
        }

        /// <summary>
        /// Base64 of the UTF-8 view XML.
        /// </summary>
        [JsonProperty]
        public string ViewContent { get; private set; }

        /// <summary>
        /// Replaces the view with the given Base64 encoded view XML.
        /// </summary>
        public void UpdateContent(string base64ViewContent)
        {
            this.ViewContent = base64ViewContent;
        }
    }
}
