/*
 * Turns a ViewData grid of nullable doubles and its row and column headers into bar, line and pie
 * chart data, and rebuilds each chart whenever its property is read. Setting ViewData raises
 * change notifications for the three chart properties, calls the OnViewDataChanged hook, and then
 * notifies ViewData itself. The bar and line charts transpose the value grid so that each column
 * becomes one dataset, with one entry for each non-null cell. The pie chart uses the first value
 * of each row in the first run of deepest-indented rows, which FirstTreeEnd finds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using VelreBex.UnifiedView.Model;
using ValsaNix.Extensions;
using ValsaNix.ViewModels.Adhoc.Charts.ChartData;

namespace ValsaNix.ViewModels.Adhoc.Charts
{
    public class ChartViewModel : INotifyPropertyChanged
    {

        private ViewData _viewData;

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewData ViewData
        {
            get { return _viewData; }

            set
            {
                // Equals also matches an equal value, not only the same instance, so such an
                // assignment raises no events and skips the hook.
                if (Equals(_viewData, value)) return;

                _viewData = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BarData)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LineData)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PieData)));


                // By this point the chart listeners have been notified and _viewData already holds
                // the new value, so an override reads the updated data.
                OnViewDataChanged();


                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ViewData)));
            }
        }

        public BarData BarData
        {
            get
            {
                // A new configuration is built on every read, so the colours and spacing always
                // come from its defaults.
                var config = new ChartConfiguration(null, null, null);


                var transposedValues = GetTransposedList();

                var formatter = new LargeNumberFormatterHelper();

                // Select is lazy, so the sets are built only when the consumer enumerates them.
                // Each dataset's name is the header at the same index on the first column axis, or
                // an empty string if there is none.
                var sets = transposedValues.Select((column, columnIndex) =>
                {
                    var entries = GetEntryList(column);

                    var data = new Set
                    {
                        Values = entries,
                        Name = ViewData.Columns.FirstOrDefault()?.ElementAtOrDefault(columnIndex)?.Name ?? string.Empty
                    };

                    data.Color = config.GetColor(columnIndex);
                    data.ValueTextColor = config.TextColor;
                    data.ValueFormatter = value => formatter.GetFormattedString(value);
                    return data;
                });

                // The widths add up to one group. For example, with 3 datasets, GroupSpace 0.2 and
                // BarSpace 0.05, barWidth is 1/(0.2+3*1.05), about 0.2985. BarSpace then scales to
                // about 0.0149 and GroupSpace to about 0.0597, and 3*(0.2985+0.0149)+0.0597 is
                // about 1.
                var barWidth = 1.0 / (config.GroupSpace + (transposedValues.Count() * (config.BarSpace + 1)));


                return new BarData
                {
                    Sets = sets,

                    BarWidth = barWidth,

                    // space is relative to total group width, 
                    // the total distance of the group to the next is the sum of the following:
                    // * space of the data point, which is 1
                    // * size of the dataset, which is relative to the data point width
                    // * space of the dataset, which is relative to the data point width
                    GroupSpace = config.GroupSpace * barWidth,
                    BarSpace = config.BarSpace * barWidth
                };
            }
        }

        public LineData LineData
        {
            get
            {
                var config = new ChartConfiguration(null, null, null);


                var transposedValues = GetTransposedList();

                var formatter = new LargeNumberFormatterHelper();

                var sets = transposedValues.Select((column, columnIndex) =>
                {
                    var entries = GetEntryList(column);

                    var data = new LineSet
                    {
                        Values = entries,
                        Name = ViewData.Columns.FirstOrDefault()?.ElementAtOrDefault(columnIndex)?.Name ?? string.Empty
                    };


                    data.Color = config.GetColor(columnIndex);
                    data.ValueTextColor = config.TextColor;
                    data.ValueFormatter = value => formatter.GetFormattedString(value);
                    data.LineCubic = config.LineCubic;

                    return data;
                });

                return new LineData
                {
                    LineSets = sets
                };
            }
        }

        public PieData PieData
        {
            get
            {
                var config = new ChartConfiguration(null, null, null);
                var formatter = new LargeNumberFormatterHelper();

                // Only the first level of the row axis is used. If there is none, an empty list
                // gives an empty pie.
                var rows = ViewData.Rows.FirstOrDefault() ?? new List<AxisElement>();
                var tree = FirstTreeEnd(rows);
                // The range runs from the start index up to, but not including, the end index.
                // Only the first cell of each row is used.
                var rawValues = (ViewData.Values ?? new List<IList<double?>>()).Skip(tree.Item1).Take(tree.Item2 - tree.Item1).Select(c => c.FirstOrDefault());
                var headers = rows.Skip(tree.Item1).Take(tree.Item2 - tree.Item1);

                // Zip stops at the shorter of the two sequences. Null cells are dropped, and
                // Math.Abs keeps the size of a negative value but loses its sign.
                var entries = rawValues.Zip(headers, (value, header) =>
                {
                    if (!value.HasValue)
                        return null;

                    return new PieEntry
                    {
                        Value = Math.Abs(value.Value),
                        Title = header.Name
                    };
                }).ToList();
                entries.RemoveAll(entry => entry == null);

                var set = new PieSet
                {
                    Entries = entries,
                    ValueTextColor = config.TextColor,
                    Colors = config.Colors,
                    ValueFormatter = (value, index) => formatter.GetFormattedString(rawValues.Where(v => v.HasValue).ElementAtOrDefault(index) ?? 0)
                };

                return new PieData
                {
                    Set = set,
                    Parent = rows.ElementAtOrDefault(tree.Item1 - 1)?.Name
                };
            }
        }

        public virtual void OnViewDataChanged()
        {

        }

        /// <summary>
        /// Returns the start and the exclusive end of the first unbroken run at the deepest indent.
        /// For example, indents [0,1,1,0,1] give (1,3), because the last 1 is not next to the run.
        /// If every indent is 0 across n rows, the result is (0,n).
        /// </summary>
        public Tuple<int, int> FirstTreeEnd(IList<AxisElement> values)
        {
            int firstTreeStart = 0, firstTreeEnd = 0, deepestIndent = 0;

            for (int i = 0; i < values.Count; i++)
            {
                var indent = (int)values[i].Indent;

                if (indent > deepestIndent)
                {
                    firstTreeStart = i;
                    firstTreeEnd = i;
                    deepestIndent = indent;
                    continue;
                }

                if (values[i].Indent == deepestIndent && firstTreeEnd + 1 == i)
                {
                    firstTreeEnd = i;
                    continue;
                }
            }

            return new Tuple<int, int>(firstTreeStart, firstTreeEnd + 1);
        }

        List<Entry> GetEntryList(IEnumerable<double?> column)
        {
            var entries = column.Select((value, rowIndex) =>
            {
                if (!value.HasValue)
                    return null;

                var data = new Entry
                {
                    X = (rowIndex + 0.5),
                    Y = (double)value,
                    Name = ViewData.Rows.FirstOrDefault()?.ElementAtOrDefault(rowIndex)?.Name ?? string.Empty
                };

                return data;
            }).ToList();

            entries.RemoveAll(entry => entry == null);
            return entries;
        }

        private IEnumerable<IEnumerable<double?>> GetTransposedList()
        {
            // Null Values becomes an empty grid, so the charts come out empty instead of throwing.
            var values = ViewData.Values ?? new List<IList<double?>>();
            return values.Transposed();
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers, this does nothing.
            PropertyChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
