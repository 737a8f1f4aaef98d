/*
 * Android chart configuration passing null for all three base arguments and supplying a
 * large-number value formatter.
 */
using Xamarin.Forms;

namespace ValsaNix.Droid.CustomRenderers.Charts
{
    public class ChartConfiguration : ValsaNix.ViewModels.Adhoc.Charts.ChartConfiguration
    {
        public ChartConfiguration() : base(null, null, null)
        {
            ValueFormatter = new LargeNumberFormatter();
        }

        public IChartValueFormatter ValueFormatter { get; private set; }
    }
}
