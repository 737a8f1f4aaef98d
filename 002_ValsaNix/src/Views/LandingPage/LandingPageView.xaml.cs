using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.LandingPage;

using VelreBex.Resx;

namespace ValsaNix.Views.LandingPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandingPageView : ContentPage, INavigationView<LandingPageViewModel>
    {
        #region Private properties

        LandingPageViewModel viewModel;

        #endregion

        #region Constructor

        public LandingPageView()
        {
            // InitializeComponent must run first because it creates the named elements; setting
            // their Text before this would hit null fields.
            InitializeComponent();

            // Hides the bar when this page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            Planning.Text = AppResources.LandingPage_Title;
            UseReports.Text = AppResources.LandingPage_ReportDescription;
            AdHocReports.Text = AppResources.LandingPage_AdHocDescription;
            OpenDocuments.Text = AppResources.LandingPage_DocumentDescription;
            TryDemo.Text = AppResources.LandingPage_Demo;
            Login.Text = AppResources.LandingPage_Login;
            ExistingAccount.Text = AppResources.LandingPage_LoginExistingAccount;

        }

        #endregion

        #region INavigationView

        /// <summary>Specifies the view model attached to the current view</summary>
        /// <inheriteddoc />
        public LandingPageViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Skips assigning an equal value so PropertyChanged is raised only on a real
                // change, avoiding redundant rebinding.
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        ///     This function is trigger when the view is loaded and the view model is attached
        ///     You can customize all your properties in here
        /// </summary>
        /// <inheriteddoc />
        public Task Initialize()
        {
            // Nothing to set up here, so a completed task lets awaiting callers continue at once.
            return Task.CompletedTask;
        }

        #endregion
    }
}
