/*
 * Configures the inherited cache storage for item history by supplying a fixed key path, an
 * encryption key and a storage key for each item type.
 */
using VelreBex.Cache.ItemCache;
using VelreBex.Model.Item;
using Splat;

namespace ValsaNix.ViewModels.Items.HistoryHandler
{
    public class ItemHistoryHandler : CacheItemHandler, IEnableLogger
    {
        public ItemHistoryHandler(ItemType itemType) : base(itemType)
        {
        }

        public ItemHistoryHandler() : base()
        {
        }

        protected override string KeyPath => "com.zalvonix.valsanix.history";
        protected override string EncryptionKey => "history-encryption-key";
        /// <summary>
        /// The enum name plus "_History", for example "Group_History", so each item type keeps its
        /// own separate history.
        /// </summary>
        protected override string Key => base.ItemType.ToString() + "_History";
    }
}
