/*
 * Sets the page title and the packages heading from localized resources, and holds the
 * LicenseViewModel assigned through ViewModel; Initialize has no work to do.
 */
using System.Threading.Tasks;
using VelreBex.Resx;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Settings.Licenses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Settings.Licenses
{
    /// <summary>
    /// Lists the third-party packages the app uses and their licence texts.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensesPage : ContentPage, INavigationView<LicenseViewModel>
    {
        private LicenseViewModel viewModel;

        public LicensesPage()
        {
            InitializeComponent();

            Title = AppResources.Settings_Acknowledgements;
            packagesTitle.Text = AppResources.ThirdParty_Packages;
        }

        /// <inheritdoc />
        public LicenseViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Assigning the view model already held returns early, so PropertyChanged fires
                // only on a real change.
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <inheritdoc />
        public Task Initialize()
        {
            // The task is already complete, so a caller awaiting it goes on at once.
            return Task.CompletedTask;
        }
    }
}
