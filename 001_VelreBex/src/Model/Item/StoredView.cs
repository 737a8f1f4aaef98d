using Newtonsoft.Json;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// A stored view of a cube as it stands in the item tree; its <see cref="Base.ItemId"/> is the view guid.
    /// </summary>
    public class StoredView : Base
    {
        public StoredView() : base(ItemType.StoredViews)
        {
        }

        /// <summary>
        /// Owner of the view; null for a global view.
        /// </summary>
        public string User { get; set; }

        public string Database { get; set; }

        public string Cube { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The view XML (plain, not Base64).
        /// </summary>
        [JsonProperty]
        public string ViewContent { get; private set; }

        /// <summary>
        /// Gives the view a new name, in the item and in its view XML. Returns false when the name
        /// is empty or the view XML has it already, so there is nothing to save.
        /// </summary>
        public bool Rename(string newName)
        {
            var view = new UnifiedView.UnifiedView(this.ViewContent);
            if (string.IsNullOrWhiteSpace(newName) || newName == view.Name)
            {
                return false;
            }

            view.Name = newName;
            this.UpdateContent(view.ToXml(false));
            this.Name = newName;
            return true;
        }

        /// <summary>
        /// Replaces the view XML.
        /// </summary>
        public void UpdateContent(string viewXml)
        {
            this.ViewContent = viewXml;
        }
    }
}
