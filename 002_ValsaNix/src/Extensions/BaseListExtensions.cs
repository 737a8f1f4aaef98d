/*
 * Applies an optional IFilter to Base items, whether already available or still pending in a task;
 * a null filter passes the items through unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelreBex.Model.Item;
using ValsaNix.ViewModels.Items.Filter;
using Splat;

namespace ValsaNix.Extensions
{
    public static class BaseListExtensions
    {
        public static async Task<IEnumerable<Base>> ApplyFilter(this IEnumerable<Base> list, IFilter filter) =>
            filter == null ? list : await filter.FilterAsync(list);

        /// <summary>
        /// Lets callers chain filtering onto an async load; the list task is awaited before it is
        /// filtered.
        /// </summary>
        public static async Task<IEnumerable<Base>> ApplyFilter(this Task<IEnumerable<Base>> taskList, IFilter filter)
        {
            if (filter == null) return await taskList;
            return await filter.FilterAsync(await taskList);
        }
    }
}
