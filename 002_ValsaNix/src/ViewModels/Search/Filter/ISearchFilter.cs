using VelreBex.Model.Item;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValsaNix.ViewModels.Search.Filter
{
    public interface ISearchFilter
    {
        /// <summary>
        /// Filters items that fullfill certain criteria based on the search term
        /// </summary>
        Task<IEnumerable<Base>> Filter(string searchTerm, IEnumerable<Base> items);
    }
}
