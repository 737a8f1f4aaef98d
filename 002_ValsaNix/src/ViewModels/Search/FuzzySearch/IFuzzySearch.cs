using VelreBex.Model.Item;
using ValsaNix.Models.FuzzySearch;

namespace ValsaNix.ViewModels.Search.FuzzySearch
{
    public interface IFuzzySearch
    {
        // Lowest value corresponds greatest match
        int Search(string mainTerm, string searchTerm);

        /// <summary>
        /// Returns a <see cref="FuzzySearchModel"/> containing the searched item and its <see cref="AccessPath"/> to it.
        /// </summary>
        FuzzySearchModel Search(Base item, string searchTerm);
    }
}
