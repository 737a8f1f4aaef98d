/*
 * Code-behind for a Xamarin.Forms account-switching page that requests a form-sheet modal style on
 * iOS and takes its title and button texts from localized resources. Tapping a list row clears the
 * selection and passes the item to the binding context's ItemSelectedCommand when that command can
 * execute.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using VelreBex.Resx;
using ValsaNix.Extensions;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Login;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountListView : ContentPage, INavigationView<AccountListViewModel>
    {
        public AccountListView()
        {
            InitializeComponent();

            // Make sure we're modal on iOS.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetModalPresentationStyle(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.FormSheet);

            Title = AppResources.Switch_Account_Title;
            Create.Text = AppResources.NewAccount_Create;
            cancelButton.Text = AppResources.NewAccount_Cancel;
        }

        #region Implementation INavigationView<AccountListViewModel>

        AccountListViewModel _vm = null;
        public AccountListViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                // Assigning the same instance again raises no change notification.
                if (Equals(_vm, value))
                    return;
                _vm = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        #endregion

        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with a null item, which
            // returns here.
            if (e.SelectedItem == null)
                return;

            // Clearing the selection lets the same row be tapped again.
            accountList.SelectedItem = null;

            // Reads BindingContext rather than the ViewModel property, so BindingContext must hold
            // an AccountListViewModel.
            if ((BindingContext as AccountListViewModel).ItemSelectedCommand.CanExecute(null))
            {
                (BindingContext as AccountListViewModel).ItemSelectedCommand.Execute(e.SelectedItem);
            }
        }
    }
}
