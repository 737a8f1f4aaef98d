using MikePhil.Charting.Formatter;

namespace ValsaNix.Droid.CustomRenderers.Charts
{
    /// <summary>
    /// A formatter for both the values of a data set and the labels of an axis.
    /// </summary>
    public interface IChartValueFormatter : IValueFormatter, IAxisValueFormatter
    {
    }
}
