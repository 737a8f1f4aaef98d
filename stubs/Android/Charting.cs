// Stand-in for the MPAndroidChart binding (MikePhil.Charting): charts keep their data and settings
// and count their refreshes; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Java.Lang;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using MikePhil.Charting.Util;

namespace MikePhil.Charting.Util
{
    public class ViewPortHandler : Object
    {
    }
}

namespace MikePhil.Charting.Formatter
{
    public interface IValueFormatter : Android.Runtime.IJavaObject
    {
        string GetFormattedValue(float value, Entry entry, int dataSetIndex, ViewPortHandler viewPortHandler);
    }

    public interface IAxisValueFormatter : Android.Runtime.IJavaObject
    {
        string GetFormattedValue(float value, AxisBase axis);
    }

    /// <summary>
    /// Labels the axis value i with the i-th of the given values; values outside them have no label.
    /// </summary>
    public class IndexAxisValueFormatter : Object, IAxisValueFormatter
    {
        private readonly string[] values;

        public IndexAxisValueFormatter(string[] values)
        {
            this.values = values ?? new string[0];
        }

        public string GetFormattedValue(float value, AxisBase axis)
        {
            // Math.Round rounds halves to even here, so 2.5 gives index 2; MPAndroidChart rounds
            // with Java's Math.round, which gives 3.
            var index = (int)System.Math.Round(value);
            return index >= 0 && index < this.values.Length ? this.values[index] : string.Empty;
        }
    }
}

namespace MikePhil.Charting.Components
{
    public abstract class ComponentBase : Object
    {
        public bool Enabled { get; set; } = true;

        public int TextColor { get; set; } = unchecked((int)0xff000000);
    }

    public class Description : ComponentBase
    {
    }

    public class Legend : ComponentBase
    {
    }

    public abstract class AxisBase : ComponentBase
    {
        public float Granularity { get; set; } = 1f;

        public float SpaceMax { get; set; }

        public bool CenterAxisLabels { get; private set; }

        public IAxisValueFormatter ValueFormatter { get; set; }

        public void SetCenterAxisLabels(bool enabled)
        {
            this.CenterAxisLabels = enabled;
        }
    }

    public class XAxis : AxisBase
    {
        public float LabelRotationAngle { get; set; }

        public XAxisPosition Position { get; set; } = XAxisPosition.Top;

        /// <summary>
        /// Only two of MPAndroidChart's axis positions are here; the library also has BOTH_SIDED,
        /// TOP_INSIDE and BOTTOM_INSIDE.
        /// </summary>
        public sealed class XAxisPosition : Java.Lang.Enum
        {
            private XAxisPosition(string name)
                : base(name)
            {
            }

            public static XAxisPosition Top { get; } = new XAxisPosition("TOP");

            public static XAxisPosition Bottom { get; } = new XAxisPosition("BOTTOM");
        }
    }

    public class YAxis : AxisBase
    {
    }
}

namespace MikePhil.Charting.Data
{
    public class Entry : Object
    {
        public Entry(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public Object Data { get; set; }
    }

    public class BarEntry : Entry
    {
        public BarEntry(float x, float y)
            : base(x, y)
        {
        }
    }

    public class PieEntry : Entry
    {
        public PieEntry(float value, string label, Object data)
            : base(0, value)
        {
            this.Label = label;
            this.Data = data;
        }

        public string Label { get; }
    }

    public interface IDataSet : Android.Runtime.IJavaObject
    {
        string Label { get; }

        int EntryCount { get; }
    }

    public interface IBarDataSet : IDataSet
    {
    }

    public interface ILineDataSet : IDataSet
    {
    }

    public interface IPieDataSet : IDataSet
    {
    }

    public abstract class BaseDataSet : Object, IDataSet
    {
        protected BaseDataSet(string label)
        {
            this.Label = label;
        }

        public string Label { get; }

        public abstract int EntryCount { get; }

        /// <summary>
        /// Setting one colour replaces the colours of the set.
        /// </summary>
        public int Color
        {
            get => this.Colors.FirstOrDefault()?.IntValue() ?? 0;
            set => this.Colors = new List<Integer> { new Integer(value) };
        }

        public IList<Integer> Colors { get; set; } = new List<Integer> { new Integer(unchecked((int)0xff8cebff)) };

        public IValueFormatter ValueFormatter { get; set; }

        public int ValueTextColor { get; set; } = unchecked((int)0xff000000);
    }

    public abstract class DataSet<T> : BaseDataSet
        where T : Entry
    {
        protected DataSet(IList<T> yVals, string label)
            : base(label)
        {
            this.Values = yVals ?? new List<T>();
        }

        public IList<T> Values { get; }

        public override int EntryCount => this.Values.Count;
    }

    public class BarDataSet : DataSet<BarEntry>, IBarDataSet
    {
        public BarDataSet(IList<BarEntry> yVals, string label)
            : base(yVals, label)
        {
        }
    }

    public class LineDataSet : DataSet<Entry>, ILineDataSet
    {
        public LineDataSet(IList<Entry> yVals, string label)
            : base(yVals, label)
        {
        }

        /// <summary>
        /// Starts empty in this stub, whereas MPAndroidChart's line data set starts with one
        /// default circle colour.
        /// </summary>
        public IList<Integer> CircleColors { get; private set; } = new List<Integer>();

        public Mode LineMode { get; private set; } = Mode.Linear;

        public void SetCircleColor(int color)
        {
            this.CircleColors = new List<Integer> { new Integer(color) };
        }

        public void SetMode(Mode mode)
        {
            this.LineMode = mode;
        }

        /// <summary>
        /// Only the linear and cubic Bézier modes are here; the library also has STEPPED and
        /// HORIZONTAL_BEZIER.
        /// </summary>
        public sealed class Mode : Java.Lang.Enum
        {
            private Mode(string name)
                : base(name)
            {
            }

            public static Mode Linear { get; } = new Mode("LINEAR");

            public static Mode CubicBezier { get; } = new Mode("CUBIC_BEZIER");
        }
    }

    public class PieDataSet : DataSet<PieEntry>, IPieDataSet
    {
        public PieDataSet(IList<PieEntry> yVals, string label)
            : base(yVals, label)
        {
        }

        public float ValueLinePart1OffsetPercentage { get; set; } = 75f;

        public bool ValueLineVariableLength { get; private set; } = true;

        public ValuePosition YValuePosition { get; set; } = ValuePosition.InsideSlice;

        public void SetValueLineVariableLength(bool enabled)
        {
            this.ValueLineVariableLength = enabled;
        }

        public sealed class ValuePosition : Java.Lang.Enum
        {
            private ValuePosition(string name)
                : base(name)
            {
            }

            public static ValuePosition InsideSlice { get; } = new ValuePosition("INSIDE_SLICE");

            public static ValuePosition OutsideSlice { get; } = new ValuePosition("OUTSIDE_SLICE");
        }
    }

    public abstract class ChartData : Object
    {
        protected ChartData(IEnumerable<IDataSet> dataSets)
        {
            this.DataSets = dataSets.Where(set => set != null).ToList();
        }

        public IList<IDataSet> DataSets { get; }

        public int DataSetCount => this.DataSets.Count;

        /// <summary>
        /// How often the data was told that its entries changed.
        /// </summary>
        public int ChangeCount { get; private set; }

        /// <summary>
        /// Only counts here; MPAndroidChart's data recomputes its minimum and maximum values at
        /// this call.
        /// </summary>
        public void NotifyDataChanged()
        {
            this.ChangeCount++;
        }
    }

    public class BarData : ChartData
    {
        public BarData(params IBarDataSet[] dataSets)
            : base(dataSets)
        {
        }

        public float BarWidth { get; set; } = 0.85f;

        /// <summary>
        /// Places the i-th bar of every set side by side in group i: a group is groupSpace plus one
        /// barWidth and barSpace per set wide, and groups follow one another from fromX.
        /// </summary>
        public void GroupBars(float fromX, float groupSpace, float barSpace)
        {
            // Sets that implement IBarDataSet without being BarDataSet are passed over, and fewer
            // than two sets are grouped without complaint here, whereas MPAndroidChart's BarData
            // throws when it holds fewer than two sets.
            var sets = this.DataSets.OfType<BarDataSet>().ToList();
            var groupWidth = groupSpace + sets.Count * (this.BarWidth + barSpace);
            var groups = sets.Select(set => set.EntryCount).DefaultIfEmpty(0).Max();
            for (var group = 0; group < groups; group++)
            {
                var x = fromX + group * groupWidth + groupSpace / 2;
                foreach (var set in sets)
                {
                    if (group < set.EntryCount)
                    {
                        set.Values[group].X = x + (this.BarWidth + barSpace) / 2;
                    }

                    x += this.BarWidth + barSpace;
                }
            }

            this.NotifyDataChanged();
        }
    }

    public class LineData : ChartData
    {
        public LineData(params ILineDataSet[] dataSets)
            : base(dataSets)
        {
        }
    }

    public class PieData : ChartData
    {
        public PieData()
            : base(Enumerable.Empty<IDataSet>())
        {
        }

        public IPieDataSet DataSet
        {
            get => this.DataSets.OfType<IPieDataSet>().FirstOrDefault();
            // Replaces the sets without calling NotifyDataChanged, so ChangeCount stays as it was;
            // MPAndroidChart's setDataSet ends by notifying the data.
            set
            {
                this.DataSets.Clear();
                this.DataSets.Add(value);
            }
        }
    }
}

namespace MikePhil.Charting.Charts
{
    public abstract class Chart : ViewGroup
    {
        protected Chart(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// A plain property here: setting it neither prepares value formatters nor notifies the
        /// chart, so DataSetChangedCount does not rise, whereas MPAndroidChart's setData ends by
        /// calling notifyDataSetChanged.
        /// </summary>
        public ChartData Data { get; set; }

        public Description Description { get; set; } = new Description();

        public Legend Legend { get; } = new Legend();

        public float ExtraLeftOffset { get; set; }

        public float ExtraRightOffset { get; set; }

        public int NoDataTextColor { get; private set; }

        /// <summary>
        /// How often the chart was told to recompute itself from its data.
        /// </summary>
        public int DataSetChangedCount { get; private set; }

        /// <summary>
        /// Only counts and invalidates here; MPAndroidChart's charts recompute their axes and
        /// offsets from the data at this call.
        /// </summary>
        public virtual void NotifyDataSetChanged()
        {
            this.DataSetChangedCount++;
            this.Invalidate();
        }

        public void SetNoDataTextColor(int color)
        {
            this.NoDataTextColor = color;
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < this.ChildCount; i++)
            {
                this.GetChildAt(i).Layout(0, 0, r - l, b - t);
            }
        }
    }

    public abstract class BarLineChartBase : Chart
    {
        protected BarLineChartBase(Context context)
            : base(context)
        {
        }

        public XAxis XAxis { get; } = new XAxis();

        public YAxis AxisLeft { get; } = new YAxis();

        public YAxis AxisRight { get; } = new YAxis();

        public bool KeepPositionOnRotation { get; set; }

        public float VisibleXRangeMaximum { get; private set; } = float.MaxValue;

        /// <summary>
        /// How often the zoom was reset so that all data fits.
        /// </summary>
        public int FitScreenCount { get; private set; }

        /// <summary>
        /// Only counts and invalidates here; MPAndroidChart's charts reset their zoom and pan.
        /// </summary>
        public void FitScreen()
        {
            this.FitScreenCount++;
            this.Invalidate();
        }

        public void SetVisibleXRangeMaximum(float maxXRange)
        {
            this.VisibleXRangeMaximum = maxXRange;
        }
    }

    public class BarChart : BarLineChartBase
    {
        public BarChart(Context context)
            : base(context)
        {
        }
    }

    public class LineChart : BarLineChartBase
    {
        public LineChart(Context context)
            : base(context)
        {
        }
    }

    public abstract class PieRadarChartBase : Chart
    {
        protected PieRadarChartBase(Context context)
            : base(context)
        {
        }
    }

    public class PieChart : PieRadarChartBase
    {
        public PieChart(Context context)
            : base(context)
        {
        }

        public string CenterText { get; set; }

        public int EntryLabelColor { get; private set; } = unchecked((int)0xffffffff);

        public int HoleColor { get; private set; } = unchecked((int)0xffffffff);

        public void SetEntryLabelColor(int color)
        {
            this.EntryLabelColor = color;
        }

        public void SetHoleColor(int color)
        {
            this.HoleColor = color;
        }
    }
}
