/*
 * Configures the document item cache: one record per ItemType, named "<ItemType>_Document", stored
 * under a document-specific path and key.
 */
using VelreBex.Model.Item;

namespace VelreBex.Cache.ItemCache
{
    public class DocumentCacheHandler : CacheItemHandler
    {
        protected override string Key => ItemType.ToString() + "_Document";

        protected override string KeyPath => "com.zalvonix.valsanix.document";

        protected override string EncryptionKey => "document-encryption-key";      
    }
}
