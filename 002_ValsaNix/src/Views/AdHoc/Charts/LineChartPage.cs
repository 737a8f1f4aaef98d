namespace ValsaNix.Views.AdHoc.Charts
{
    /// <summary>
    /// The line chart tab of the ad hoc report; the platform renderer draws the chart.
    /// </summary>
    public class LineChartPage : BaseChartPage
    {
        public LineChartPage()
        {
            Title = VelreBex.Resx.AppResources.Adhoc_Tab_Line;
            IconImageSource = "AdhocLine";
        }
    }
}
