/*
 * Keeps top-level Frameset and Report items that carry the given tag, plus groups that contain
 * such an item somewhere below. The work runs on a background thread, and failures are logged as
 * fatal and rethrown as ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Model.Item;
using ValsaNix.Extensions;
using Splat;

namespace ValsaNix.ViewModels.Items.Filter
{
    public class ItemTypeFilterForTags : IFilter
    {
        private readonly IList<ItemType> itemTypes;
        private readonly string tag;

        public ItemTypeFilterForTags(string tag)
        {
            this.tag = tag;
            itemTypes = new List<ItemType> {ItemType.Frameset, ItemType.Report};
        }

        public async Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items)
        {
            try
            {
                // If no item, even a nested one, is a Frameset or Report, an empty list is
                // returned without checking any tags.
                var result = await Task.Run(() => !items.Any(IfContainsItemTypes)
                    ? new List<Base>()
                    : items.Where(IfContainsTags));
                return result;
            }
            catch (Exception ex)
            {
                LogHost.Default.Fatal(ex, ex.Message);
                throw new ArgumentNullException(ex.Message, ex);
            }
        }

        private bool IfContainsTags(Base item)
        {
            // Tags may be null; such items fail the tag test instead of throwing.
            return (itemTypes.Contains(item.ItemType) && ((ItemBase) item).Tags != null &&
                    ((ItemBase) item).Tags.Contains(tag)) ||
                   (item.ItemType == ItemType.Group &&
                    ((Group) item).InvokeCondition(IfContainsTags).Contains(true));
        }

        private bool IfContainsItemTypes(Base item)
        {
            // A group never counts as a match itself, only through what InvokeCondition yields for
            // its contents.
            return (item.ItemType != ItemType.Group && itemTypes.Contains(item.ItemType)) ||
                   item.ItemType == ItemType.Group &&
                   ((Group) item).InvokeCondition(IfContainsItemTypes).Contains(true);
        }
    }
}
