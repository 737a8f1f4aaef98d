using Xamarin.Forms;

namespace ValsaNix.Shell
{
	/// <summary>
	/// The <see cref="SplitViewEmptyPage" />
	/// is the start page for the <see cref="SplitViewPage" />.
	/// </summary>
	public partial class SplitViewEmptyPage : ContentPage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SplitViewEmptyPage"/> class.
		/// </summary>
		public SplitViewEmptyPage()
		{
			// Loads the centred NoReports image shown while the content pane holds no report.
			InitializeComponent();
		}
	}
}
