/*
 * Shows a form-sheet page whose table holds text fields for account entry cell models and picker
 * cells for picker cell models; the cancel and save bar items get their texts here. The view model
 * arrives through the ViewModel setter, which raises a change only when the new instance is
 * different.
 */
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ValsaNix.Views.AdHoc.Edit
{
    /// <summary>
    /// Saves the edited view as a new stored view under a name, a description and a write access.
    /// </summary>
    public partial class EditStoredViewPage : ContentPage, INavigationView<EditStoredViewViewModel>
    {
        private EditStoredViewViewModel viewModel;

        public EditStoredViewPage()
        {
            InitializeComponent();
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
            Title = VelreBex.Resx.AppResources.EditStoredView_PageTitle_New;
            cancelItem.Text = VelreBex.Resx.AppResources.EditAdhoc_BarButtonTitle_Cancel;
            saveItem.Text = VelreBex.Resx.AppResources.EditAdHoc_BarButtonTitle_Save;
            // These calls must come after InitializeComponent, which creates storedViewTable. Each
            // Register rebuilds the table, and models of unregistered types get no cell.
            storedViewTable.Register<Account.AccountTextField, ViewModels.Account.AccountEntryCellModel>();
            storedViewTable.Register<Settings.Cells.PickerCell, ViewModels.Settings.Cells.PickerCellModel>();
        }

        public EditStoredViewViewModel ViewModel
        {
            get => viewModel;
            set
            {
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }

        public Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
