/*
 * Builds an ad hoc grid from one row header and six columns and checks the text and colour of each
 * value cell. Each column carries its own format or style. The services the grid looks up through
 * Splat are registered first. The current culture is fixed to en-US so number text is the same on
 * any machine, and it is restored afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Splat;
using ValsaNix.Models.AdHoc;
using ValsaNix.ViewModels.Adhoc;
using ValsaNix.ViewModels.Adhoc.Style;
using VelreBex.Cache.Theme;
using VelreBex.UnifiedView.Model;
using Xamarin.Forms;
using Xunit;

namespace Tests.App
{
    public class AdhocGridTests
    {
        [Fact]
        public void ValueCellsShowTheFormatAndStyleOfTheirColumn()
        {
            // The services as App.InjectDependencies registers them.
            Locator.CurrentMutable.RegisterConstant<IThemeHandler>(new ValsaNix.Models.ThemeHandler());
            Locator.CurrentMutable.RegisterConstant<IFormatFinder>(new FormatFinder());
            Locator.CurrentMutable.RegisterConstant<IDecoratorFactory>(new StyleDecoratorFactory(), "Style");
            Locator.CurrentMutable.RegisterConstant<IDecoratorFactory>(new FormatDecoratorFactory(), "Format");
            Locator.CurrentMutable.RegisterConstant<IStyleFormatExtractor>(new StyleExtractor(), "Style");
            Locator.CurrentMutable.RegisterConstant<IStyleFormatExtractor>(new FormatExtractor(), "Format");
            // The culture is saved so the finally block can put it back even when an assert fails.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // One row header, one row of six columns and no headers. Each column's StyleFormat
                // comes from Column.
                var data = new ViewData
                {
                    Rows = new List<IList<AxisElement>> { new List<AxisElement> { new AxisElement { Name = "Sales", Indent = 1, DrillState = AxisDrillState.Collapsed } } },
                    Columns = new List<IList<AxisElement>>
                    {
                        new List<AxisElement>
                        {
                            // Only this column has a style; its red background is checked against
                            // the first value cell.
                            Column("#,##0.0,K", "background-color: rgb(255,0,0);"),
                            Column("#,##0.0,,M"),
                            Column("[$€-de-DE] #,##0.00"),
                            Column("0.000"),
                            Column(null),
                            Column(null)
                        }
                    },
                    Headers = new List<IList<AxisElement>>(),
                    Values = new List<IList<double?>> { new List<double?> { 1234567, 1234567, 1234.5, 2.5, 1234.5, null } }
                };
                var grid = new ValsaNix.ViewModels.Adhoc.AdhocViewModel();
                grid.UpdateData(data);

                // Row 1 is the data row. Its cell 0 is the row header, so cells 1 to 6 line up
                // with the six columns.
                var values = grid.Cells[1];
                var german = 1234.5.ToString("C", new CultureInfo("de-DE"));
                // The first two texts are expected to be scaled by thousands and by millions. The
                // third equals 1234.5 formatted as German currency. The fourth follows 0.000, the
                // fifth uses the en-US default, and the null value gives an empty string.
                Assert.Equal(
                    new[] { "1,234.57K", "1.23M", german, "2.500", "1,234.5", string.Empty },
                    new[] { 1, 2, 3, 4, 5, 6 }.Select(i => ((GridValueCellModel)values[i]).Value).ToArray());
                // rgb(255,0,0) is expected as Color(1, 0, 0), each channel taken from 0..255 to
                // 0..1.
                Assert.Equal(new Color(1, 0, 0), ((GridValueCellModel)values[1]).BackgroundColor);
                Assert.Equal(Color.Default, ((GridValueCellModel)values[2]).BackgroundColor);
                // The corner cell above the row headers is empty.
                Assert.IsType<GridEmptyCellModel>(grid.Cells[0][0]);
                // The row header was built Collapsed, so its drill indicator is the right-arrow
                // image.
                Assert.Equal("AdhocRightArrow", ((FileImageSource)((GridHeaderCellModel)values[0]).DrillIndicator).File);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Puts only the keys it is given into StyleFormat. A column with no format is named
        /// "plain".
        /// </summary>
        private static AxisElement Column(string format, string style = null)
        {
            var styleFormat = new JObject();
            if (format != null)
            {
                styleFormat[StyleFormatConstants.Format] = format;
            }

            if (style != null)
            {
                styleFormat[StyleFormatConstants.Style] = style;
            }

            return new AxisElement { Name = format ?? "plain", StyleFormat = styleFormat };
        }
    }
}
