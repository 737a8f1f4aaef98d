namespace ValsaNix.Views.AdHoc.Charts
{
    /// <summary>
    /// The pie chart tab of the ad hoc report; the platform renderer draws the chart.
    /// </summary>
    public class PieChartPage : BaseChartPage
    {
        public PieChartPage()
        {
            Title = VelreBex.Resx.AppResources.Adhoc_Tab_Pie;
            IconImageSource = "AdhocPie";
        }
    }
}
