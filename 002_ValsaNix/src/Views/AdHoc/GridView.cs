/*
 * Computes layout sizes and separator decorations for a grid control whose leading rows and
 * columns are frozen as headers. Bindable properties hold the rows of cell models, the frozen row
 * and column counts, per-header blank flags and a selection command. UpdateSizes walks the given
 * rows column by column, picks the widest header, value and empty model in each column, binds each
 * to a template-built cell and measures it. That gives one width per column and one shared height
 * for every row. CreateDecorations turns the frozen counts and blank flags into IndexPath-keyed
 * separators and header backgrounds. Both methods treat the grid as a list of rows, with the first
 * row setting the column count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ValsaNix.Extensions;
using ValsaNix.Models.AdHoc;
using ValsaNix.ViewModels.Adhoc;
using ValsaNix.Views.AdHoc.GridCells;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.AdHoc
{
    /// <summary>
    /// A Xamarin.Forms View that holds the grid state as bindable properties; sizes and decorations
    /// are computed only when its two methods are called.
    /// </summary>
    public class GridView : View
    {
        /// <summary>
        /// UpdateSizes casts this value to DataTemplateSelector, so it must be a selector that
        /// returns a template for each of the three cell model types.
        /// </summary>
        public static readonly BindableProperty DataTemplateProperty = BindableProperty.Create("DataTemplate", typeof(DataTemplate), typeof(GridView));
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(IList<IList<IGridCellModel>>), typeof(GridView), default(IList<IList<IGridCellModel>>));
        public static readonly BindableProperty FrozenRowsProperty = BindableProperty.Create("FrozenRows", typeof(int), typeof(GridView), 0);
        public static readonly BindableProperty FrozenColumnsProperty = BindableProperty.Create("FrozenColumns", typeof(int), typeof(GridView), 0);
        /// <summary>
        /// CreateDecorations indexes the outer list by frozen column and the inner list by body-row
        /// offset; it needs at least FrozenColumns inner lists.
        /// </summary>
        public static readonly BindableProperty BlankRowHeadersProperty = BindableProperty.Create("BlankRowHeaders", typeof(IList<IList<bool>>), typeof(GridView), default(IList<IList<bool>>));
        /// <summary>
        /// Mirrors BlankRowHeaders: the outer list is indexed by frozen row and the inner list by
        /// body-column offset, with at least FrozenRows inner lists.
        /// </summary>
        public static readonly BindableProperty BlankColumnHeadersProperty = BindableProperty.Create("BlankColumnHeaders", typeof(IList<IList<bool>>), typeof(GridView), default(IList<IList<bool>>));
        public static readonly BindableProperty SelectedCommandProperty = BindableProperty.Create("SelectedCommand", typeof(ICommand), typeof(GridView), default(ICommand));

        public DataTemplate DataTemplate
        {
            get => (DataTemplate)GetValue(DataTemplateProperty);
            // Every setter here returns early on an equal value, then stores it and raises a
            // change notice under the property name through the caller-name overload.
            set
            {
                if (Equals(DataTemplate, value))
                    return;
                SetValue(DataTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        public IList<IList<IGridCellModel>> Source
        {
            get => (IList<IList<IGridCellModel>>)GetValue(SourceProperty);
            set
            {
                if (Equals(Source, value))
                    return;
                SetValue(SourceProperty, value);
                OnPropertyChanged();
            }
        }

        public int FrozenRows
        {
            get => (int)GetValue(FrozenRowsProperty);
            set
            {
                if (FrozenRows == value)
                    return;
                SetValue(FrozenRowsProperty, value);
                OnPropertyChanged();
            }
        }

        public int FrozenColumns
        {
            get => (int)GetValue(FrozenColumnsProperty);
            set
            {
                if (FrozenColumns == value)
                    return;
                SetValue(FrozenColumnsProperty, value);
                OnPropertyChanged();
            }
        }

        public IList<IList<bool>> BlankRowHeaders
        {
            get => (IList<IList<bool>>)GetValue(BlankRowHeadersProperty);
            set
            {
                if (Equals(BlankRowHeaders, value))
                    return;
                SetValue(BlankRowHeadersProperty, value);
                OnPropertyChanged();
            }
        }

        public IList<IList<bool>> BlankColumnHeaders
        {
            get => (IList<IList<bool>>)GetValue(BlankColumnHeadersProperty);
            set
            {
                if (Equals(BlankColumnHeaders, value))
                    return;
                SetValue(BlankColumnHeadersProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand SelectedCommand
        {
            get => (ICommand)GetValue(SelectedCommandProperty);
            set
            {
                if (Equals(SelectedCommand, value))
                    return;
                SetValue(SelectedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns per-column widths and per-row heights. Only the widest header and value model
        /// and an empty model in each column are measured for real, so a column costs at most three
        /// template measurements rather than one per cell.
        /// </summary>
        public (IList<double>, IList<double>) UpdateSizes(IList<IList<IGridCellModel>> cells, ICellSizeHandler sizeHandler)
        {
            // The text measurer only ranks models by width; the returned sizes come from
            // sizeHandler measuring a bound cell.
            var measure = Locator.Current.GetService<ITextMeasure>();
            // If DataTemplate is not a selector, this is null and the next line throws.
            var templateSelector = DataTemplate as DataTemplateSelector;

            var valueContentCell = templateSelector.SelectTemplate(new GridValueCellModel(), this).CreateContent() as GridValueCell;
            var headerContentCell = templateSelector.SelectTemplate(new GridHeaderCellModel(), this).CreateContent() as GridHeaderCell;
            var emptyContentCell = templateSelector.SelectTemplate(new GridEmptyCellModel(), this).CreateContent() as ViewCell;

            // Lookup is by exact runtime type, so a model subclass not listed here would throw
            // KeyNotFoundException below.
            var cellMap = new Dictionary<Type, ViewCell>
            {
                { typeof (GridValueCellModel), valueContentCell},
                { typeof (GridHeaderCellModel), headerContentCell},
                { typeof (GridEmptyCellModel), emptyContentCell},
            };

            // For each column, find the cell with the longest text and measure it.
            var widths = new List<double>();
            // A single height is kept across all columns, so every row gets the tallest candidate
            // found anywhere in the grid.
            var height = 0d;

            // The column count comes from the first row only; columns past its length are never
            // measured, and empty input yields no widths.
            for (var i = 0; i < (cells.FirstOrDefault()?.Count() ?? 0); i++)
            {
                GridValueCellModel longestValueCellModel = null;
                var longestValueCellWidth = 0d;
                GridHeaderCellModel longestHeaderCelModell = null;
                var longestHeaderCelWidth = 0d;
                // Empty cells are not measured; the last one met in the column stands in for all
                // of them.
                GridEmptyCellModel longestEmptyCelModell = null;

                foreach (var row in cells)
                {
                    // A row shorter than the first yields null here, which matches no branch and
                    // is skipped.
                    var cell = row.ElementAtOrDefault(i);

                    // Header and value cells are ranked separately because they use different
                    // fonts from their template cells.
                    if (cell is GridHeaderCellModel gridHeaderCellModel)
                    {
                        var measurement = gridHeaderCellModel.Measure(measure, headerContentCell.TitleFont);
                        if (measurement > longestHeaderCelWidth)
                        {
                            longestHeaderCelModell = gridHeaderCellModel;
                            longestHeaderCelWidth = measurement;
                        }
                        continue;
                    }

                    if (cell is GridValueCellModel gridValueCellModel)
                    {
                        var measurement = gridValueCellModel.Measure(measure, valueContentCell.TitleFont);
                        if (measurement > longestValueCellWidth)
                        {
                            longestValueCellModel = gridValueCellModel;
                            longestValueCellWidth = measurement;
                        }
                    }
                    else if (cell is GridEmptyCellModel gridEmptyCellModel)
                    {
                        longestEmptyCelModell = gridEmptyCellModel;
                        continue;
                    }
                }

                // Find the maximum height of the three target cells.
                var size = new IGridCellModel[] { longestHeaderCelModell, longestValueCellModel, longestEmptyCelModell, }
                .Select(cell =>
                {
                    // A column with no cell of a given kind contributes a zero size, so it never
                    // raises the max.
                    if (cell is null)
                        return new Size(0, 0);

                    var container = cellMap[cell.GetType()];

                    // The Select is deferred, so this binding and the measurement run each time
                    // one of the Max calls below enumerates the sequence.
                    container.BindingContext = cell;

                    return sizeHandler.GetContentSize(container);
                });

                // Example: candidate sizes 32×20, 52×18 and 0×0 give a height candidate of 20 and
                // a column width of 52 + 2 = 54.
                height = Math.Max(height, size.Max(z => z.Height));

                widths.Add(size.Max(z => z.Width) + 2);
            }

            // Every row gets the same height; the list length is the number of rows passed in.
            return (widths, Enumerable.Repeat(height, cells.Count()).ToList());
        }

        /// <summary>
        /// Separators between body cells are keyed at the first body row or column. Header
        /// separators are kept only where the blank flag for the next row or column is false.
        /// Because ElementAtOrDefault returns false past the end, missing flags count as not blank.
        /// Example: with FrozenRows 2, body row 2 in frozen column 0 checks BlankRowHeaders[0][1],
        /// and the last body row reads one past a list of body-row length, so it is always kept.
        /// </summary>
        public IList<GridViewDecoration> CreateDecorations()
        {
            // Decorations exist only when both counts are positive. Source must then be non-empty,
            // with at least FrozenRows rows and at least FrozenColumns cells in its first row;
            // otherwise First or a negative Range count throws.
            if (FrozenRows > 0 && FrozenColumns > 0)
            {
                // For merging the 2 ranged vertical lines of the footer and the header
                var ColumnHeaderBottomToBody = Enumerable.Range(FrozenColumns, Source.First().Count() - FrozenColumns).Select(i => new IndexPath(FrozenRows, i)).ToList();

                // For merging the 2 ranged horizontal lines of the left rows and the right rows
                var BodyRightToLeft = Enumerable.Range(FrozenRows, Source.Count - FrozenRows).Select(i => new IndexPath(i, FrozenColumns)).ToList();

                // Active row header horizontal separators on available rows
                var HeaderCellRightToLeftWhereHasCellToTheBottom = Enumerable.Range(0, FrozenColumns).SelectMany(column => Enumerable.Range(FrozenRows, Source.Count - FrozenRows).Where(row => !BlankRowHeaders[column].ElementAtOrDefault(row - FrozenRows + 1)).Select(row => new IndexPath(row, column))).ToList();

                // Active column header vertical separators on available columns
                var BodyRightToLeftWhereHasCellToTheRight = Enumerable.Range(0, FrozenRows).SelectMany(row => Enumerable.Range(FrozenColumns, Source.First().Count() - FrozenColumns).Where(column => !BlankColumnHeaders[row].ElementAtOrDefault(column - FrozenColumns + 1)).Select(column => new IndexPath(row, column))).ToList();

                // Get columns of the row header and rows of the column header
                var RowHeader = Enumerable.Range(0, FrozenColumns).Select(c => new IndexPath(FrozenRows, c)).ToList();
                // RowHeader puts one path per frozen column on the first body row, and
                // ColumnHeader puts one path per frozen row on the first body column. These mark
                // where the header edges meet the body.
                var ColumnHeader = Enumerable.Range(0, FrozenRows).Select(r => new IndexPath(r, FrozenColumns)).ToList();

                // Get the last or first vertical/ horizontal seperator of the headers
                var Last = Enumerable.Range(0, FrozenRows).Select(row => new IndexPath(row, FrozenColumns - 1)).ToList();
                // Last is the final frozen column on each frozen row, and First is the final
                // frozen row on each frozen column. Together they trace the inner edges of the
                // top-left corner block. The three backgrounds are appended after all separators,
                // in that list order.
                var First = Enumerable.Range(0, FrozenColumns).Select(column => new IndexPath(FrozenRows - 1, column)).ToList();

                // Outout
                return GridViewDecoration.VerticalCellSeperators(ColumnHeaderBottomToBody) // Draw vertical seperator lines of the body
                .Concat(GridViewDecoration.HorizontalCellSeperators(BodyRightToLeft)) // Draw horizontal seperator lines of the body
                .Concat(GridViewDecoration.RowHeaderHorizontalSperators(HeaderCellRightToLeftWhereHasCellToTheBottom)) // Draw row header separators
                .Concat(GridViewDecoration.RowHeaderVerticalSeperators(RowHeader)) // Draw vertical separator lines of the row headers
                .Concat(GridViewDecoration.ColumnHeaderVerticalSeperator(BodyRightToLeftWhereHasCellToTheRight)) // Draw column header separators
                .Concat(GridViewDecoration.ColumnHeaderHorizontalSeperators(ColumnHeader)) // Draw horizontal separator lines of the column headers
                .Concat(GridViewDecoration.CornerHorizontalSperators(First)) // Draw last corner separator line
                .Concat(GridViewDecoration.CornerVerticalSeperator(Last))// Draw first corner separator line
                .Append(GridViewDecoration.RowHeaderBackground(FrozenRows, FrozenColumns)) // Draw the header background behind the row header separators
                .Append(GridViewDecoration.ColumnHeaderBackground(FrozenRows, FrozenColumns)) // Draw the header background behind the column header separators
                .Append(GridViewDecoration.CornerHeaderBackground(FrozenRows, FrozenColumns)) // Draw the corner background behind the corner separators
                .ToList();
            }
            else
            {
                // With either count at zero there are no headers to separate, so callers get an
                // empty, non-null list.
                return new List<GridViewDecoration>();
            }
        }
    }
}
