/*
 * Builds a flat list of favourite items from an item tree on a background thread, descending into
 * groups. Whether to filter by device is read from the current account setting through Splat's
 * service locator for each matching item. Any failure is logged as fatal and rethrown as
 * ArgumentNullException, with the original as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Model.Item;
using ValsaNix.Extensions;
using ValsaNix.Models.Settings;
using Splat;

namespace ValsaNix.ViewModels.Items.Filter
{
    public class FavoriteFilter : IFilter
    {
        private readonly IList<ItemType> itemTypes;
        private readonly string tag;

        public FavoriteFilter(IList<ItemType> itemTypes, string tag)
        {
            this.itemTypes = itemTypes;
            this.tag = tag;
        }

        public async Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items)
        {
            try
            {
                var result = await Task.Run(() =>
                {
                    var subResult = items.ForEach(IfFavorite).SelectMany(c => c);
                    return subResult;
                });
                return result;
            }
            catch (Exception ex)
            {
                LogHost.Default.Fatal(ex, ex.Message);
                throw new ArgumentNullException(ex.Message, ex);
            }
        }

        private IEnumerable<Base> IfFavorite(Base item)
        {
            List<Base> result = new List<Base>();
            // Only ItemBase items carry a favourite flag; stored views are never favourites. The
            // tree is flattened here, so items of other tabs' types are dropped here as well.
            if (item is ItemBase && ((ItemBase) item).IsFavorite && itemTypes.Contains(item.ItemType))
            {
                // The device check depends on the tab's types, not the item's. With Report in
                // itemTypes and FilterByDevice on, a favourite Document that lacks the tag is
                // dropped as well.
                if ((itemTypes.Contains(ItemType.Report) || itemTypes.Contains(ItemType.Frameset)) &&
                    Locator.Current.GetService<IAccountSettingManager>().CurrentAccountSetting.FilterByDevice)
                {
                    if (((ItemBase) item).Tags != null && ((ItemBase) item).Tags.Contains(tag))
                    {
                        result.Add(item);
                    }
                }
                else
                {
                    result.Add(item);
                }
            }
            else if (item.ItemType == ItemType.Group)
            {
                // Group results are flattened into this list, and the group itself is not added
                // here, so only its matching descendants reach the output.
                IEnumerable<IEnumerable<Base>> subItem = ((Group) item).InvokeCondition(IfFavorite);
                result.AddRange(subItem.SelectMany(c => c));
            }

            return result;
        }
    }
}
