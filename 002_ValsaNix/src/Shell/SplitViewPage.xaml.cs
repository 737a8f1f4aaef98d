using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.TabBar;
using Splat;
using Xamarin.Forms;

namespace ValsaNix.Shell
{
	/// <summary>
	/// The <see cref="SplitViewPage" />
	/// is the main shell in which the <see cref="AppShellViewModel">menu </see> and all
	/// <see cref="TabBar.OpenContent" /> pages are displayed.
	/// </summary>
	public partial class SplitViewPage : INavigationView<SplitViewModel>
	{
		private SplitViewModel viewModel;
		private System.Action showDisplayModeButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="SplitViewPage" /> class.
		/// </summary>
		public SplitViewPage()
		{
			InitializeComponent();
		}


		/// <inheritdoc />
		public SplitViewModel ViewModel
		{
			get => viewModel;
			set
			{
				// Assigning the same view model again raises no change notification.
				if (Equals(viewModel, value)) return;
				viewModel = value;
				OnPropertyChanged();
			}
		}

		/// <inheritdoc />
		public System.Action ShowDisplayModeButton
		{
			get => showDisplayModeButton;
			set
			{
				if (Equals(showDisplayModeButton, value)) return;
				showDisplayModeButton = value;
				OnPropertyChanged();
			}
		}

		/// <inheritdoc />
		public async Task Initialize()
		{
			// ViewModel must be assigned before this runs, because its MasterModel is what the
			// menu page is built from.
			Master = await Locator.Current.GetService<INavigationService>()
			                      .CreatePage<AppShellViewModel>(ViewModel.MasterModel);
			// The placeholder is wrapped in a NavigationPage so the content pane has a navigation
			// bar and stack.
			Detail = new NavigationPage(new SplitViewEmptyPage());
		}
	}
}
