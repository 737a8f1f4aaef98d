/*
 * Adapts a C# delegate to MPAndroidChart's value-formatter interface, deriving from
 * Java.Lang.Object so the native chart can hold and call it. Data labels pass their entry to the
 * delegate, while axis labels have no entry and pass null.
 */
using System;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using MikePhil.Charting.Util;

namespace ValsaNix.Droid.CustomRenderers.Charts
{
    public class ChartDefaultValueFormatter : Java.Lang.Object, IChartValueFormatter
    {
        private readonly Func<float, Entry, string> func;

        public ChartDefaultValueFormatter(Func<float, Entry, string> func)
        {
            this.func = func;
        }

        public string GetFormattedValue(float value, Entry entry, int dataSetIndex, ViewPortHandler viewPortHandler)
        {
            return func(value, entry);
        }

        public string GetFormattedValue(float value, AxisBase axis)
        {
            return func(value, null);
        }
    }
}
