using System.Collections.Generic;
using VelreBex.Model.Item;
using ValsaNix.Models.FuzzySearch;
using ValsaNix.ViewModels.Search.FuzzySearch;

namespace ValsaNix.Extensions
{
    public static class GroupExtensions
    {
        /// <summary>
        /// Scores every item below the group, at any depth, against the search term and returns those that match.
        /// </summary>
        public static IEnumerable<FuzzySearchModel> FuzzySearch(this Group group, IFuzzySearch fuzzySearch, string searchTerm)
        {
            var matches = new List<FuzzySearchModel>();
            foreach (var item in group.Elements ?? new List<Base>())
            {
                var match = fuzzySearch.Search(item, searchTerm);
                if (match != null)
                {
                    matches.Add(match);
                }

                if (item is Group subGroup)
                {
                    matches.AddRange(subGroup.FuzzySearch(fuzzySearch, searchTerm));
                }
            }

            return matches;
        }
    }
}
