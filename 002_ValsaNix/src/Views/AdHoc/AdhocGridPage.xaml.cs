/*
 * Builds the page from its XAML layout, then sets its title from a resource string and its icon
 * image by name.
 */
using Xamarin.Forms;

namespace ValsaNix.Views.AdHoc
{
	public partial class AdhocGridPage : ContentPage
	{
		public AdhocGridPage()
		{
			InitializeComponent();
			Title = VelreBex.Resx.AppResources.Adhoc_Tab_Grid;
			IconImageSource = "AdhocGrid";
		}
    }
}
