using VelreBex.Model.Item;

namespace ValsaNix.Models.FuzzySearch
{
    /// <summary>
    /// An item found by the fuzzy search and how far its name is from the search term (0 for a name that contains it).
    /// </summary>
    public class FuzzySearchModel
    {
        public int Distance { get; set; }

        public Base Item { get; set; }
    }
}
