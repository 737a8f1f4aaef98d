/*
 * Tests that a UnifiedView built in code writes XML that reads back unchanged and passes
 * validation, and that axis swapping, hiding a subset and removing then re-adding a definition
 * keep that state. It also tests that expand and collapse change the structural entries of
 * whichever subset definition governs an element. AssertReadsBackAndValidates is the shared
 * round-trip check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.Model;
using Xunit;

namespace Tests.Core
{
    public class UnifiedViewTests
    {
        [Fact]
        public void ViewXmlSurvivesChangesAndReadsBackValid()
        {
            var view = new UnifiedView { Database = "Demo", Cube = "Sales", Name = "Report", ZeroSuppression = 1, ExpandMode = ExpandMode.Auto };
            // Header subset "0" carries a Sum rule over 2023 and 2024, which must survive the
            // round trip.
            var header = new Subset("0", false, null) { Rule = new Rule("Sum Years", CalMemberFunctionTypes.Sum, new List<string> { "2023", "2024" }) };
            // Subsets 0, 1 and 2 go on the header, row and column axes through their XElements.
            view.Headers.AddSubset(header.XElement);
            view.Rows.AddSubset(new Subset("1", false, null).XElement);
            view.Columns.AddSubset(new Subset("2", false, null).XElement);
            for (int i = 0; i < 3; i++)
            {
                // One definition per subset id 0 to 2, with the dimension equal to the index.
                var subsetDef = new SubsetDef(i.ToString(), i) { Sorting = ViewCommon.SortingFilter(2, SortingFilterType.SortAscending) };
                subsetDef.AddStructural(ViewCommon.DefaultStructural);
                view.AddSubsetDefinition(subsetDef);
            }
            AssertReadsBackAndValidates(view);

            var read = new UnifiedView(view.ToXml());
            // PathMode is never set here, yet it reads back as 2.
            Assert.Equal(("Demo", "Sales", "Report", view.Guid, 1, ExpandMode.Auto, 2), (read.Database, read.Cube, read.Name, read.Guid, read.ZeroSuppression, read.ExpandMode, read.PathMode));
            Assert.Equal(CalMemberFunctionTypes.Sum, read.SubsetForId("0").Rule.Function);
            Assert.Equal(new[] { "2023", "2024" }, read.SubsetForId("0").Rule.GetElements());
            // The row axis holds subset "1" at position 0.
            Assert.Equal("1", read.SubsetDefForAxisPosition(AxisType.Row, 0).Id);

            // The copy is swapped under its own guid; the original keeps its axes and guid.
            var copy = view.GetCopy("copy");
            // Swap exchanges rows and columns, so subset "1" moves to column 0 in the copy only.
            Assert.True(copy.Swap());
            Assert.Equal((AxisType.Column, 0), copy.AxisPositionOfSubset("1"));
            Assert.Equal((AxisType.Row, 0), view.AxisPositionOfSubset("1"));
            Assert.NotEqual("copy", view.Guid);
            AssertReadsBackAndValidates(copy);
            // An empty view has nothing to swap, so Swap returns false.
            Assert.False(new UnifiedView().Swap());

            // A hidden subset is shown on no axis.
            view.SubsetForId("2").Hidden = true;
            Assert.Null(view.AxisPositionOfSubset("2"));

            // A definition removed and added again finds its stored definition directly before it.
            view.SubsetDefForId("1").Stored = "\"Top\";False";
            SubsetDef rowDef = view.SubsetDefForId("1");
            view.RemoveSubsetDefs("1");
            Assert.Null(view.SubsetDefForId("1"));
            view.AddSubsetDefinition(rowDef);
            Assert.Equal("\"Top\";False", view.SubsetDefForId("1").Stored);
            // The dimension 1 given at construction is kept after re-adding.
            Assert.Equal(1, view.SubsetDefForId("1").Dimension);
            AssertReadsBackAndValidates(view);
        }

        [Fact]
        public async Task ExpandCollapseChangesTheDefinitionGoverningTheElement()
        {
            var view = new UnifiedView();
            view.Rows.AddSubset(new Subset("0", false, null).XElement);
            var subsetDef = new SubsetDef("0", 0);
            subsetDef.AddStructural(ViewCommon.DefaultStructural);
            view.AddSubsetDefinition(subsetDef);
            // An element on the only row subset, whose definition starts from the default
            // structural.
            var element = new AxisElement { SubsetId = "0", Path = "All\\Europe" };

            // Each plain call toggles: the first expands the path, the second collapses it.
            await view.ExpandCollapse(null, element, false);
            Assert.Equal(ExpandState.Expanded, subsetDef.IsPathExpanded(element.Path, view.PathMode));
            await view.ExpandCollapse(null, element, false);
            Assert.Equal(ExpandState.Collapsed, subsetDef.IsPathExpanded(element.Path, view.PathMode));

            // Expanding all levels below uses the unlimited descendents filter; collapsing all drops it.
            await view.ExpandCollapse(null, element, true);
            // The all-levels expand adds an entry whose depth is int.MaxValue, that is, no limit.
            Assert.Contains("All\\Europe;0;False;;;;;0;2147483647;True", subsetDef.GetAllStructurals());
            await view.ExpandCollapse(null, element, true);
            Assert.Equal(ExpandState.Collapsed, subsetDef.IsPathExpanded(element.Path, view.PathMode));

            // Below a position with an except, the except's definition changes and the subset's stays.
            view.SubsetForId("0").AddExcept("All\\Asia", "LE0");
            view.AddSubsetDefinition(subsetDef.GetCopy("LE0"));
            // Position All\Asia falls under the except, so LE0 is expanded while subsetDef stays
            // collapsed.
            await view.ExpandCollapse(null, new AxisElement { SubsetId = "0", Path = "All\\Europe", Position = "All\\Asia" }, false);
            Assert.Equal(ExpandState.Expanded, view.SubsetDefForId("LE0").IsPathExpanded(element.Path, view.PathMode));
            Assert.Equal(ExpandState.Collapsed, subsetDef.IsPathExpanded(element.Path, view.PathMode));
        }

        private static void AssertReadsBackAndValidates(UnifiedView view)
        {
            string xml = view.ToXml();
            Assert.Equal(xml, new UnifiedView(xml).ToXml());
            // The ToXml(true) output must read back to the same plain XML, so it carries the same
            // content.
            Assert.Equal(xml, new UnifiedView(view.ToXml(true)).ToXml());
            var errors = new List<string>();
            // Validation reports problems through the callback, so an empty list means the XML is
            // valid.
            ViewCommon.ValidatViewXml(xml, (sender, e) => errors.Add(e.Message));
            Assert.Empty(errors);
        }
    }
}
