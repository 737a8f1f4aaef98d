/*
 * Shows the view model's filter cells in a list on a modal page, passes each tapped cell to the
 * view model, and saves when the page leaves the screen. ViewModel must be set before Initialize,
 * taps or disappearance, since each of them uses it.
 */
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using ValsaNix.ViewModels.Adhoc.Edit.Cells;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ValsaNix.Views.AdHoc.Edit
{
    public partial class EditFilterPage : ContentPage, INavigationView<EditFilterViewModel>
    {
        private EditFilterViewModel viewModel;
        public EditFilterPage()
        {
            InitializeComponent();
            // On iOS, a modal presentation of this page appears as a form sheet.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
        }

        public EditFilterViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Setting the same instance again raises no change notification.
                if (Equals(viewModel, value)) return;
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public Task Initialize()
        {
            itemlList.ItemsSource = ViewModel.FilterCells;
            return Task.CompletedTask;
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast assumes that every list item is a FilterCellModel.
            ViewModel.CellTap((FilterCellModel)e.Item);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This runs each time the page disappears, not only when it is closed.
            ViewModel.Save();
        }
    }
}
