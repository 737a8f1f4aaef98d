/*
 * Scores how closely a search term matches an item's name, ignoring case. A name that contains the
 * term scores 0. Otherwise the score is the Levenshtein distance to the whole name, or to its
 * closest space-separated word.
 */
using Fastenshtein;
using VelreBex.Model.Item;
using ValsaNix.Models.FuzzySearch;
namespace ValsaNix.ViewModels.Search.FuzzySearch
{
    public class FuzzySearch : IFuzzySearch
    {
        public FuzzySearchModel Search(Base item, string searchTerm)
        {
            if (searchTerm == null)
                return null;

            int distanceMain = Search(item.Name, searchTerm);
            // A name scores as a match only when the distance is below its length, so "Bank"
            // against "Bonk" (distance 1) matches.
            if(distanceMain < item.Name.Length)
                return new FuzzySearchModel() { Distance = distanceMain, Item = item };

            return null;
        }

        public int Search(string mainTerm, string searchTerm)
        {
            if (mainTerm.ToLower().Contains(searchTerm.ToLower()))
                return 0;

            var mainArray = mainTerm.Split(' ');
            if(mainArray.Length == 1)
                return Levenshtein.Distance(mainTerm.ToLower().Trim(), searchTerm.ToLower().Trim());
            else
            {
                int result = 100;
                foreach (var item in mainArray)
                {
                    var distance = Levenshtein.Distance(item.ToLower().Trim(), searchTerm.ToLower().Trim());
                    if(distance < item.Length)
                        result = distance < result ? distance : result;
                }
                return result;
            }
        }
    }
}
