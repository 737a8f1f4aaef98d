/*
 * Startup page code-behind that hides the navigation bar and carries a StartupViewModel; its
 * Initialize has no work and returns an already completed task.
 */
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Startup;
using PropertyChanged;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Startup
{
    [AddINotifyPropertyChangedInterface]
    public partial class StartupView : ContentPage, INavigationView<StartupViewModel>
    {
        public StartupView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public StartupViewModel ViewModel { get; set; }

        public Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
