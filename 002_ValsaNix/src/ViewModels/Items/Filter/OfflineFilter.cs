/*
 * Keeps top-level documents whose ItemId is a key in the item cache, plus groups that contain such
 * a document somewhere below. A null input returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.ItemCache;
using VelreBex.Model.Item;
using ValsaNix.Extensions;
using Splat;

namespace ValsaNix.ViewModels.Items.Filter
{
    public class OfflineFilter : IFilter
    {
        private ICacheItem cacheItem;
        private IList<string> touchedIds;

        public async Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items)
        {
            try
            {
                // cacheItem is reloaded on every call and read by IfAvailableOffline, so it must
                // be set before the predicate runs.
                cacheItem = await Locator.Current.GetService<ICacheItemHandler>().GetAsync<CacheItem>();
                touchedIds = new List<string>();
                // Where is deferred: the predicate runs when the caller enumerates the result,
                // outside this try block, and uses cacheItem as it is at that time.
                var result = await Task.Run(() => items?.Where(IfAvailableOffline));
                return result;
            }
            catch (Exception ex)
            {
                LogHost.Default.Fatal(ex, ex.Message);
                throw new ArgumentNullException(ex.Message, ex);
            }
        }

        private bool IfAvailableOffline(Base item)
        {
            return (item.ItemType == ItemType.Document &&
                    cacheItem.CacheDict.Keys.Contains(((VelreBex.Model.Item.Document) item).ItemId)) ||
                   (item.ItemType == ItemType.Group &&
                    ((Group) item).InvokeCondition(IfAvailableOffline).Contains(true));
        }
    }
}
