/*
 * Shows the SAML logout web view and forwards each completed navigation to the view model's
 * command.
 */
using System;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SamlLogoutPage : ContentPage, INavigationView<SamlLogoutViewModel>
    {
        private SamlLogoutViewModel _viewModel;

        public SamlLogoutPage()
        {
            InitializeComponent();

            // Navigated fires after each page finishes loading, so the command runs once per
            // completed load.
            Browser.Navigated += Navigated;
        }

        public SamlLogoutViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                if (Equals(_viewModel, value))
                    return;
                _viewModel = value;
                OnPropertyChanged();
            }
        }

        public System.Threading.Tasks.Task Initialize()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void Navigated(object sender, EventArgs e)
        {
            // The page itself is the command parameter. A null command is skipped.
            ViewModel.NavigatedCommand?.Execute(this);
        }
    }
}
