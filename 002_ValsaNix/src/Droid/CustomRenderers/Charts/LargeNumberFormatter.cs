/*
 * Adapts one large-number helper to the chart library's value and axis formatter interfaces,
 * deriving from Java.Lang.Object so the Android binding can hold it; both overloads use only the
 * float value.
 */
using Java.Lang;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using MikePhil.Charting.Util;
using ValsaNix.ViewModels.Adhoc.Charts;

namespace ValsaNix.Droid.CustomRenderers.Charts
{
    public class LargeNumberFormatter : Object, IChartValueFormatter, IAxisValueFormatter
    {
        private readonly LargeNumberFormatterHelper helper = new LargeNumberFormatterHelper();

        public string GetFormattedValue(float value, Entry entry, int dataSetIndex, ViewPortHandler viewPortHandler)
        {
            return helper.GetFormattedString(value);
        }

        public string GetFormattedValue(float value, AxisBase axis)
        {
            return helper.GetFormattedString(value);
        }
    }
}
