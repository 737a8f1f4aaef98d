/*
 * Builds the map tab: loads the XAML, sets the tab icon and localized title, then shows a fixed
 * starting map region.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ValsaNix.Views.AdHoc.Charts;
using ValsaNix.Views.AdHoc.Map;

namespace ValsaNix.Views.AdHoc
{
    public partial class AdhocMapPage : BaseChartPage
    {
        public AdhocMapPage()
        {
            InitializeComponent();
            IconImageSource = "AdhocMap";
            Title = VelreBex.Resx.AppResources.Adhoc_Tab_Map;

            // The span covers 11 degrees of latitude by 8 degrees of longitude around the centre.
            Map.MoveToRegion(new Xamarin.Forms.Maps.MapSpan(new Xamarin.Forms.Maps.Position(50.609110, 10.694010), 11.0, 8.0));
        }
    }
}
