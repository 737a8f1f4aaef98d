namespace ValsaNix.Views.AdHoc.Charts
{
    /// <summary>
    /// The bar chart tab of the ad hoc report; the platform renderer draws the chart.
    /// </summary>
    public class BarChartPage : BaseChartPage
    {
        public BarChartPage()
        {
            Title = VelreBex.Resx.AppResources.Adhoc_Tab_Bar;
            IconImageSource = "AdhocBar";
        }
    }
}
