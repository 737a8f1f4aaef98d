/*
 * Lists the view model's Cells in an iOS form-sheet modal and hands each tapped cell to the view
 * model for navigation. ViewModel must be set before Initialize, which binds the list and installs
 * a refresh callback.
 */
using System;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.AdHoc.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DimensionSetPage : ContentPage, INavigationView<DimensionSetViewModel>
    {
        DimensionSetViewModel viewModel;
        public DimensionSetViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Skips the change notification when the same view model is assigned again.
                if (Equals(viewModel, value))
                    return;
                
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }


        public DimensionSetPage()
        {
            InitializeComponent();
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped item of any type other than CheckMarkCellModel throws InvalidCastException
            // here.
            var item = (CheckMarkCellModel)e.Item;
            ViewModel.NavigateToEditFilterPage(item);
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e) { Console.WriteLine(string.Empty); }

        public System.Threading.Tasks.Task Initialize()
        {
            dimensions.ItemsSource = ViewModel.Cells;
            ViewModel.ResetDataSource = () =>
            {
                // Marshals to the main thread, so the view model can trigger a refresh from any
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Clearing first forces a rebind even when Cells is the same collection
                    // instance.
                    dimensions.ItemsSource = null;
                    dimensions.ItemsSource = ViewModel.Cells;
                });
            };
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            await ViewModel.LoadDatabase().ConfigureAwait(false);
        }
    }
}
