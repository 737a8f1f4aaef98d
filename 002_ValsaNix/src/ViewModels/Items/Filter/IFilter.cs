/*
 * Asynchronously narrows a sequence of Base items to the ones the filter keeps.
 */
using VelreBex.Model.Item;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValsaNix.ViewModels.Items.Filter
{
    public interface IFilter
    {
        Task<IEnumerable<Base>> FilterAsync(IEnumerable<Base> items);
    }
}
