/*
 * Extension methods that turn the shared ChartData view-model types into MPAndroidChart data
 * objects for the Android renderers. Each converter copies values into float entries and carries
 * over set names, colours and value text colours. It also wraps the view model's formatting
 * delegate in a ChartDefaultValueFormatter, so the native chart calls back into it.
 * XAxisFormattter supplies the index-to-label mapping used by the bar and line x axes.
 */
using System.Linq;
using Java.Lang;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using Xamarin.Forms.Platform.Android;
using Data = ValsaNix.ViewModels.Adhoc.Charts.ChartData.Data;

namespace ValsaNix.Droid.CustomRenderers.Charts
{
    public static class ChartDataConverter
    {
        public static BarData ToDroid(this ViewModels.Adhoc.Charts.ChartData.BarData barData)
        {
            var data = new BarData(barData.Sets.Select(set =>
                    {
                        // Each view-model value becomes a BarEntry at its X with height Y, both
                        // cast to float.
                        var dataSet = new BarDataSet(set.Values.Select(entry => new BarEntry((float)entry.X, (float)entry.Y)).ToArray(), set.Name)
                        {
                            ValueTextColor = set.ValueTextColor.ToAndroid(),
                            ValueFormatter = new ChartDefaultValueFormatter((value, e) => set.ValueFormatter(value))
                        };
                        dataSet.Color = set.Color.ToAndroid();

                        return dataSet;
                    }).ToArray())
                    { BarWidth = (float)barData.BarWidth };
            // Grouping applies only with two or more sets, and groups start at x 0. In
            // MPAndroidChart each group spans (BarWidth + BarSpace) × set count + GroupSpace; for
            // example, 2 sets at width 0.4 with bar space 0.05 and group space 0.1 span exactly
            // 1.0, one category per x unit.
            if (data.DataSetCount > 1)
            {
                data.GroupBars(0f, (float)barData.GroupSpace, (float)barData.BarSpace);
            }

            return data;
        }

        public static LineData ToDroid(this ViewModels.Adhoc.Charts.ChartData.LineData data)
        {
            return new LineData(data.LineSets.Select(set =>
            {
                var dataSet = new LineDataSet(set.Values.Select(entry => new Entry((float)entry.X, (float)entry.Y)).ToArray(), set.Name)
                {
                    ValueTextColor = set.ValueTextColor.ToAndroid(),
                    ValueFormatter = new ChartDefaultValueFormatter((value, e) => set.ValueFormatter(value))
                };
                dataSet.Color = set.Color.ToAndroid();
                dataSet.SetCircleColor(set.Color.ToAndroid());
                // LineCubic selects a smoothed curve through the points instead of straight
                // segments.
                dataSet.SetMode(set.LineCubic ? LineDataSet.Mode.CubicBezier : LineDataSet.Mode.Linear);
                return dataSet;
            }).ToArray());
        }

        public static PieData ToDroid(this ViewModels.Adhoc.Charts.ChartData.PieData data, ChartConfiguration config)
        {
            // Each slice stores its index as a Java Integer in the entry's data, so the value
            // formatter below can pass the slice position to the view model.
            var dataSet = new PieDataSet(data.Set.Entries.Select((e, i) => new PieEntry((float)e.Value, e.Title, (Java.Lang.Object)new Integer(i))).ToArray(), data.Set.Name);
            // Colours are converted to packed ARGB ints and boxed as Java Integers, the form
            // PieDataSet.Colors takes.
            dataSet.Colors = data.Set.Colors.Select(c => (Integer)c.ToAndroid().ToArgb()).ToList();
            if (config.PieUseValueLines)
            {
                // To show that the values lead to the slices
                dataSet.ValueLinePart1OffsetPercentage = 0.8f;
                dataSet.SetValueLineVariableLength(true);
                // To move the values outside
                dataSet.YValuePosition = PieDataSet.ValuePosition.OutsideSlice;
            }

            dataSet.ValueTextColor = data.Set.ValueTextColor.ToAndroid().ToArgb();
            dataSet.ValueFormatter = new ChartDefaultValueFormatter((value, entry) =>
            {
                // Falls back to index 0 when the entry is null, as on the axis formatting path, or
                // carries no Integer.
                var i = (entry.Data as Integer)?.IntValue() ?? 0;
                return data.Set.ValueFormatter(value, i);
            });
            var pieData = new PieData
            {
                DataSet = dataSet
            };

            return pieData;
        }

        public static IAxisValueFormatter XAxisFormattter(this Data data)
        {
            // Labels are the names of the first set's values, so x index 2 shows the third name;
            // with no sets the formatter gets an empty label array.
            return new IndexAxisValueFormatter(data.Sets.FirstOrDefault()?.Values.Select(e => e.Name).ToArray() ?? new string[0]);
        }
    }
}
