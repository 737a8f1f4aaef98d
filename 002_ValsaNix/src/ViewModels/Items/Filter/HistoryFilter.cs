/*
 * Turns the history cache into an ordered list of items. Each id in the history cache is looked up
 * in the item tree, found items are ordered by their stored value with the largest first, and ids
 * with no match are deleted from the cache. The work runs on a background thread, and failures are
 * logged as fatal and rethrown as ArgumentNullException wrapping the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Cache.ItemCache;
using VelreBex.Model.Item;
using ValsaNix.Extensions;
using ValsaNix.Models;
using ValsaNix.Models.Settings;
using Splat;

namespace ValsaNix.ViewModels.Items.Filter
{
    public class HistoryFilter : IFilter
    {
        private readonly ICacheItemHandler itemHistoryHandler;
        private readonly IList<ItemType> itemTypes;
        private readonly string tag;

        public HistoryFilter(ICacheItemHandler itemHistoryHandler, IList<ItemType> itemTypes, string tag)
        {
            this.itemHistoryHandler = itemHistoryHandler;
            this.itemTypes = itemTypes;
            this.tag = tag;
        }

        public async Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items)
        {
            try
            {
                return await FilterItems(items);
            }
            catch (Exception ex)
            {
                LogHost.Default.Fatal(ex, ex.Message);
                throw new ArgumentNullException(ex.Message, ex);
            }
        }


        private async Task<IEnumerable<Base>> FilterItems(IEnumerable<Base> items)
        {
            var result = await Task.Run(async () =>
            {
                // Ids are collected here and removed in one DeleteAsync call after the loop, so
                // the cache dictionary is not changed while its keys are being enumerated.
                var shouldDeleteKeys = new List<string>();
                var itemsDict = new Dictionary<Base, long>();
                var historyList = await itemHistoryHandler.GetAsync<CacheItem>();
                foreach (var itemId in historyList.CacheDict.Keys)
                {
                    var subResult = items
                        .ForEach(c => FindItem(c, itemId), true)
                        .FirstOrDefault();
                    if (subResult != null)
                    {
                        // For example, history {a: 5, b: 9, c: 2} with c absent from the tree
                        // yields [b's item, a's item] and deletes c.
                        itemsDict[subResult] = historyList.CacheDict[itemId];
                    }
                    else
                    {
                        // An id also lands here when its item exists but fails the device tag
                        // check in FindItem, so such entries are removed from the history too.
                        shouldDeleteKeys.Add(itemId);
                    }
                }

                await itemHistoryHandler.DeleteAsync<CacheItem>(shouldDeleteKeys);
                return itemsDict.OrderByDescending(c => c.Value).Select(c => c.Key);
            });
            return result;
        }

        private Base FindItem(Base item, string itemId)
        {
            // Only non-group items match by id. Groups are searched through InvokeCondition, and
            // the first result it yields is returned.
            if (item.ItemType != ItemType.Group && item.ItemId == itemId)
            {
                if ((itemTypes.Contains(ItemType.Report) || itemTypes.Contains(ItemType.Frameset)) &&
                    Locator.Current.GetService<IAccountSettingManager>().CurrentAccountSetting.FilterByDevice)
                {
                    if (((ItemBase) item).Tags != null && ((ItemBase) item).Tags.Contains(tag))
                    {
                        return item;
                    }
                }
                else
                {
                    return item;
                }
            }
            else if (item.ItemType == ItemType.Group)
            {
                var itemResult = ((Group) item).InvokeCondition(c => FindItem(c, itemId), true);
                return itemResult.FirstOrDefault();
            }

            return null;
        }
    }
}
