/*
 * Keeps top-level items by type on a background thread, and groups are kept whole rather than
 * pruned. Failures are logged as fatal and rethrown as ArgumentNullException.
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
    public class ItemTypeFilter : IFilter
    {
        private readonly IList<ItemType> itemTypes;

        public ItemTypeFilter(IList<ItemType> itemTypes)
        {
            this.itemTypes = itemTypes;
        }

        public async Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items)
        {
            try
            {
                // With Group in the list, only each item's own type counts. Otherwise a group is
                // kept when anything InvokeCondition reaches inside it matches: with {Report}, a
                // group holding a report stays while a top-level Document is dropped.
                var result = await Task.Run(() => itemTypes.Contains(ItemType.Group)
                    ? items.Where(c => itemTypes.Contains(c.ItemType))
                    : items.Where(IfContainsItemTypes));
                return result;
            }
            catch (Exception ex)
            {
                LogHost.Default.Fatal(ex, ex.Message);
                throw new ArgumentNullException(ex.Message, ex);
            }
        }

        private bool IfContainsItemTypes(Base item)
        {
            return itemTypes.Contains(item.ItemType) ||
                   (item.ItemType == ItemType.Group &&
                    ((Group) item).InvokeCondition(IfContainsItemTypes).Contains(true));
        }
    }
}
