/*
 * Turns a ViewData pivot result into a rectangular grid of cell models and keeps the grid's header
 * data in properties that PropertyChanged weaves change notification into. UpdateData is the entry
 * point: it has both extractors refine themselves against the data, records header counts and
 * repeat flags, then calls ConvertData. ConvertData lays out column header rows above value rows
 * and has the extractors decorate each cell. Microchart visibility is a field shared by
 * ConvertData, which stamps it on every new value cell, and ToggleMicrocharts, which flips it and
 * pushes it to cells already built.
 */
using VelreBex;
using VelreBex.Cache.Theme;
using VelreBex.UnifiedView.Model;
using ValsaNix.Extensions;
using ValsaNix.Models.AdHoc;
using ValsaNix.ViewModels.Adhoc.Style;
using PropertyChanged;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ValsaNix.ViewModels.Adhoc
{
    [Preserve(AllMembers = true)]
    [AddINotifyPropertyChangedInterface]
    public class AdhocViewModel : IEnableLogger
    {
        private readonly IStyleFormatExtractor styleExtractor;
        private readonly IStyleFormatExtractor formatExtractor;
        
        private IList<IList<IGridCellModel>> cells;
        private IList<IList<bool>> blankRowHeaders;
        private IList<IList<bool>> blankColumnHeaders;
        private int columnHeaderCount;
        private int rowHeaderCount;
        private ICommand selected;
        private string loadingText;
        /// <summary>
        /// Kept across UpdateData calls, so a rebuilt grid keeps the visibility last chosen by
        /// ToggleMicrocharts.
        /// </summary>
        private bool microchartsVisible = false;
        private bool showLoading;

        public AdhocViewModel()
        {
            // Both extractors come from Splat under the contract names "Style" and "Format", so
            // they can be different implementations of one interface; value cells get both
            // applied, header cells only the style one.
            styleExtractor = Locator.Current.GetService<IStyleFormatExtractor>("Style");
            formatExtractor = Locator.Current.GetService<IStyleFormatExtractor>("Format");
        }

        public IList<IList<IGridCellModel>> Cells { get => cells; set => cells = value; }

        public IList<IList<bool>> BlankRowHeaders { get => blankRowHeaders; set => blankRowHeaders = value; }

        public IList<IList<bool>> BlankColumnHeaders { get => blankColumnHeaders; set => blankColumnHeaders = value; }
        public int ColumnHeaderCount { get => columnHeaderCount; set => columnHeaderCount = value; }
        public int RowHeaderCount { get => rowHeaderCount; set => rowHeaderCount = value; }

        public ICommand Selected { get => selected; set => selected = value; }
        
        public string LoadingText { get => loadingText; set => loadingText = value; }
        public bool ShowLoading { get => showLoading; set => showLoading = value; }

        /// <summary>
        /// Output rows are Columns.Count header rows followed by one row per entry of Values, and
        /// each row starts with Rows.Count leading cells (blanks in header rows, row headers in
        /// value rows). Example: 2 row header levels, 1 column header level and 3 value rows of 4
        /// give 4 rows of 2+4=6 cells. Any exception is logged and null is returned.
        /// </summary>
        public IList<IList<IGridCellModel>> ConvertData(ViewData content)
        {
            try
            {
                var result = new List<IList<IGridCellModel>>();

                // Min and max per value column, taken over the transposed Values so that index k -
                // Rows.Count picks the pair for a cell's column; they scale the microchart bars
                // below.
                var minMaxs = content.Values.Transposed().Select(column =>
                {
                    var min = column.Min();
                    var max = column.Max();
                    return (min, max);
                }).ToArray();
                
                for (int j = 0; j < content.Columns.Count + content.Values.Count; j++)
                {
                    if (j < content.Columns.Count)
                    {
                        // Column Headers
                        var row = Enumerable.Repeat((IGridCellModel)new GridEmptyCellModel(), content.Rows.Count)
                                            .Concat(content.Columns[j].Select(e => new GridHeaderCellModel { Element = e }))
                                            .ToList();
                        // Only the header cells after the Rows.Count blank lead-in are decorated;
                        // k - Rows.Count is the header's position within column level j.
                        for (int k = content.Rows.Count; k < row.Count; k++)
                        {
                            if (row[k] is IDecorated decorated)
                            {
                                styleExtractor.ApplyStyleFormat(j, k - content.Rows.Count, decorated, DecoratorType.Column);
                            }
                        }
                        result.Add(row);
                    }
                    else
                    {
                        // Index of the value row being built, used both into Values and into each
                        // Rows level.
                        var rowSrc = j - content.Columns.Count;

                        var row = new List<IGridCellModel>();
                        for (int k = 0; k < content.Rows.Count + content.Values[rowSrc].Count; k++)
                        {
                            if (k < content.Rows.Count)
                            {
                                // Row Headers
                                var model = new GridHeaderCellModel { Element = content.Rows[k][rowSrc] };
                                // Row headers are decorated with the value row index and a second
                                // index of 0 for every header level.
                                styleExtractor.ApplyStyleFormat(rowSrc, 0, model, DecoratorType.Row);
                                                                
                                row.Add(model);
                            }
                            else
                            {
                                // Normal Values
                                var (min, max) = minMaxs[k - content.Rows.Count];
                                var value = content.Values[rowSrc][k - content.Rows.Count];
                                // Resolved for each value cell; its CurrentTheme supplies the
                                // negative and positive bar colours.
                                var theme = Locator.Current.GetService<IThemeHandler>();
                                // Negative values are divided by the column minimum and the rest
                                // by the maximum, giving a bar length relative to the largest
                                // magnitude on that side: with min -4 and max 8, -2 gives 0.5 and
                                // 2 gives 0.25. A null value gives an empty Value, RawValue 0 and
                                // percentage 0, and since the lifted comparison null < 0 is false
                                // it takes the positive colour.
                                var valueModel = new GridValueCellModel
                                {
                                    Value = value != null ? value.Value.ToString() : string.Empty,
                                    RawValue = value != null ? value.Value : 0d,
                                    MicroChartPercentage = value != null ? (value < 0 ? value / min : value / max) ?? 0 : 0,
                                    MicroChartColor = value < 0 ? theme.CurrentTheme.ChartNegativeColor : theme.CurrentTheme.ChartPositiveColor,
                                    MicroChartVisible = microchartsVisible
                                };
                                

                                // Style is applied before format, both with the cell's row and
                                // column inside Values rather than its position in the grid.
                                styleExtractor.ApplyStyleFormat(rowSrc, k - content.Rows.Count, valueModel, DecoratorType.Value);
                                formatExtractor.ApplyStyleFormat(rowSrc, k - content.Rows.Count, valueModel, DecoratorType.Value);

                                row.Add(valueModel);
                            }
                        }
                        result.Add(row);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                this.Log().Info("Convertdata Issue: {0}", ex.Message);
                return null;
            }
        }

        public void UpdateData(ViewData data)
        {
            // Both extractors are refined against the new data before ConvertData calls their
            // ApplyStyleFormat for each cell.
            styleExtractor.RefineStyleFormat(data);
            formatExtractor.RefineStyleFormat(data);
            
            // Counts and repeat flags are replaced even when ConvertData later fails and Cells
            // keeps the previous grid.
            ColumnHeaderCount = data.Columns.Count;
            RowHeaderCount = data.Rows.Count;

            // One list per header level holding each header's SameAsPrevious flag, so repeated
            // headers can be told apart from new ones.
            BlankRowHeaders = data.Rows.Select(headers => (IList<bool>)headers.Select(h => h.SameAsPrevious).ToList()).ToList();
            BlankColumnHeaders = data.Columns.Select(headers => (IList<bool>)headers.Select(h => h.SameAsPrevious).ToList()).ToList();                        

            var result = ConvertData(data);
            // A failed conversion returns null; Cells then keeps the previous grid rather than
            // being cleared.
            if (result != null)
            {
                Cells = result;
            }        
        }

        public void ToggleMicrocharts()
        {
            // With no grid yet the flag is left unchanged, so the first conversion still uses the
            // current setting.
            if (Cells == null)
                return;

            microchartsVisible = !microchartsVisible;
            // Cells already built are updated in place; header and empty cells fail the type check
            // and are skipped.
            foreach (var row in Cells)
            {
                foreach (var cell in row)
                {
                    if (cell is GridValueCellModel valueCell)
                    {
                        valueCell.MicroChartVisible = microchartsVisible;
                    }
                }
            }
        }

    }
}
