using System;

namespace VelreBex.Model.Item
{
    /// <summary>
    /// An item the user opens: a report, an ad-hoc report or a document.
    /// </summary>
    public abstract class ItemBase : Base
    {
        protected ItemBase(ItemType itemType) : base(itemType)
        {
        }

        /// <summary>
        /// Whether the user marked the item as favourite.
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Absolute URL or server path of the preview image.
        /// </summary>
        public Uri PreviewImageUrl { get; set; }

        /// <summary>
        /// Tags of the item, e.g. "default_report", "phone", "landscape".
        /// </summary>
        public string[] Tags { get; set; }
    }
}
