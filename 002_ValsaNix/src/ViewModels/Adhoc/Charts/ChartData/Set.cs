/*
 * Plain data holders for chart content with no behaviour of their own. Entries are x/y points that
 * sit inside a Set, which also carries a name, colours and a value formatter. Data groups sets,
 * and BarData adds width and spacing values. LineData presents its LineSets through the base Sets
 * property. The pie classes stand apart: PieData holds one PieSet of titled values with a colour
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.Adhoc.Charts.ChartData
{
    public class Entry
    {
        public double X { get; set; }
        public double Y { get; set; }
        public string Name { get; set; }

        public Entry() { }
    }

    public class Set
    {
        public IEnumerable<Entry> Values { get; set; }
        public string Name { get; set; }
        public Color ValueTextColor { get; set; }
        public Color Color { get; set; }
        public Func<double, string> ValueFormatter { get; set; }

        public Set() { }
    }

    public class BarData : Data
    {
        public double BarWidth { get; set; }
        public double GroupSpace { get; set; }
        public double BarSpace { get; set; }

        public BarData() { }
    }

    public class Data
    {
        public virtual IEnumerable<Set> Sets { get; set; }

        public Data() { }
    }

    public class LineSet : Set
    {
        public bool LineCubic { get; set; }

        public LineSet() { }
    }

    public class LineData : Data
    {
        public IEnumerable<LineSet> LineSets { get; set; }

        /// <summary>
        /// The getter returns LineSets unchanged, since IEnumerable&lt;LineSet&gt; is covariant to
        /// IEnumerable&lt;Set&gt;.
        /// </summary>
        public override IEnumerable<Set> Sets
        {
            get => LineSets;
            // The as-cast turns any element that is not a LineSet into a null entry. Select is
            // lazy, so the casts run again on each enumeration of the source that was passed in.
            set => LineSets = value.Select(s => s as LineSet);
        }

        public LineData() { }
    }

    public class PieEntry
    {
        public double Value { get; set; }
        public string Title { get; set; }

        public PieEntry() { }
    }

    public class PieSet
    {
        public IList<PieEntry> Entries { get; set; }
        public string Name { get; set; }
        public Color ValueTextColor { get; set; }
        public IList<Color> Colors { get; set; }
        public Func<double, int, string> ValueFormatter { get; set; }

        public PieSet() { }
    }

    public class PieData
    {
        public PieSet Set { get; set; }
        public string Parent { get; set; }

        public PieData() { }
    }
}
