using System.Threading.Tasks;
using VelreBex.Resx;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Login
{
    /// <summary>
    /// Login screen of the active account: its picture and name, the login button and the way to
    /// the account list. A double pan over the screen opens the log.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, INavigationView<LoginViewModel>
    {
        private LoginViewModel viewModel;

        public LoginPage()
        {
            InitializeComponent();

            loginButton.Text = AppResources.LandingPage_Login;
            switchAccountButton.Text = AppResources.Login_ButtonLabel_SwitchAccount;
        }

        /// <inheritdoc />
        public LoginViewModel ViewModel
        {
            get => viewModel;
            set
            {
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Logs in at once when the active account has auto-login on; this is tried only once
        /// after the app starts.
        /// </summary>
        public Task Initialize()
        {
            return ViewModel.LoginIfAutoLogin();
        }
    }
}
