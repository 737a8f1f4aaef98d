/*
 * Checks FuzzySearchFilter over reports nested in groups. Matches are expected from any depth as
 * one flat list, and the groups themselves are never returned. For "sales" the near miss "Sals" is
 * left out. For "revnue" only "Revenue" is found, not "Revenues". A query with no close name gives
 * an empty result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelreBex.Model.Item;
using ValsaNix.ViewModels.Search.Filter;
using ValsaNix.ViewModels.Search.FuzzySearch;
using Xunit;

namespace Tests.App
{
    public class FuzzySearchTests
    {
        private static Report Report(string name) => new Report { Name = name };

        [Fact]
        public async Task OnlyTheClosestNamesAreFoundAtAnyDepth()
        {
            var items = new List<Base>
            {
                Report("Sales 2020"),
                Report("Sals"),
                new Group { Name = "Finance", Elements = new List<Base> { Report("Revenue"), new Group { Name = "Plans", Elements = new List<Base> { Report("Sales plan"), Report("Revenues") } } } },
            };
            var filter = new FuzzySearchFilter(new FuzzySearch());

            var contained = await filter.Filter("sales", items);
            Assert.Equal(new[] { "Sales 2020", "Sales plan" }, contained.Select(item => item.Name));

            var misspelt = await filter.Filter("revnue", items);
            Assert.Equal(new[] { "Revenue" }, misspelt.Select(item => item.Name));

            Assert.Empty(await filter.Filter("zzzz", items));
        }
    }
}
