/*
 * Filters items against a search term on a background thread. Each item is scored by the injected
 * IFuzzySearch, and a group also adds the matches returned by its own FuzzySearch call. Only the
 * matches that share the smallest distance are returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Model.Item;
using ValsaNix.Extensions;
using ValsaNix.ViewModels.Search.FuzzySearch;

namespace ValsaNix.ViewModels.Search.Filter
{
    public class FuzzySearchFilter : ISearchFilter
    {
        private readonly IFuzzySearch fuzzySearch;

        public FuzzySearchFilter(IFuzzySearch fuzzySearch)
        {
            this.fuzzySearch = fuzzySearch;
        }

        public async Task<IEnumerable<Base>> Filter(string searchTerm, IEnumerable<Base> items)
        {

            var result = await Task.Run(() =>
            {
                List<Models.FuzzySearch.FuzzySearchModel> matches = new List<Models.FuzzySearch.FuzzySearchModel>();
                foreach(Base item in items)
                {
                    var fuzzyResult = fuzzySearch.Search(item, searchTerm);
                    if (fuzzyResult != null)
                        matches.Add(fuzzyResult);

                    // A group is scored by its own name above and also contributes the matches
                    // found through its FuzzySearch call.
                    if(item.ItemType == ItemType.Group)
                    {
                        var list = ((Group)item).FuzzySearch(fuzzySearch, searchTerm);
                        matches.AddRange(list);
                    }
                }

                IEnumerable<Base> returnValue;
                // Min throws on an empty sequence, so an empty match list takes this branch and
                // yields an empty result.
                if (matches.Count == 0)
                    returnValue = matches.Select(c => c.Item);
                else
                {
                    // With distances 0, 2 and 0, minDistance is 0 and only the two items with
                    // distance 0 are returned.
                    var minDistance = matches.OrderBy(c => c.Distance).Min(c => c.Distance);
                    returnValue = matches.Where(c => c.Distance == minDistance).Select(c => c.Item);
                }

                return returnValue;
            });

            return result;
        }
    }
}
