/*
 * Runs filters one after another, each receiving the previous one's output, so order matters and
 * later filters see only what earlier ones kept. Null entries are skipped, and an empty chain
 * returns the input unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelreBex.Model.Item;

namespace ValsaNix.ViewModels.Items.Filter
{
    public class CombineFilter : IFilter
    {
        private IEnumerable<IFilter> filters;

        public CombineFilter(IEnumerable<IFilter> filters)
        {
            this.filters = filters;
        }

        public async Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items)
        {
            var filtered = items;
            foreach (var filter in filters)
            {
                if (filter != null)
                {
                    filtered = await filter.FilterAsync(filtered);
                }
            }

            return filtered;
        }
    }
}
