/*
 * Shows a modal or pushed page for editing an ad hoc item, built around a table whose rows are
 * cell models shown by the view cells registered in the constructor. The page holds an
 * EditAdHocViewModel and raises a change notification when it is replaced. After construction and
 * assignment of ViewModel, Initialize adds a cancel toolbar item for modal navigation, and each
 * appearance asks the view model to load its database. ViewModel must be set before Initialize
 * runs or the page appears, since both read it without a null check.
 */
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ValsaNix.Views.AdHoc.Edit
{
    public partial class EditAdHocPage : ContentPage, INavigationView<EditAdHocViewModel>
    {
        EditAdHocViewModel viewModel;
        public EditAdHocViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Assigning the same instance, or null over null, returns early so no change
                // notification is raised.
                if (object.Equals(viewModel, value)) return;

                viewModel = value;
                OnPropertyChanged();
            }
        }

        public EditAdHocPage()
        {
            InitializeComponent();
            // On iOS the page is shown as a form sheet when presented modally.
            On<iOS>().SetModalPresentationStyle(UIModalPresentationStyle.FormSheet);
            // Each call pairs a view cell type with the cell model type it displays.
            adHocTable.Register<Cells.AdHocInformationViewCell, ViewModels.Adhoc.Edit.Cells.AdhocInformationCellModel>();
            adHocTable.Register<Settings.Cells.PickerCell, ViewModels.Settings.Cells.PickerCellModel>();
            adHocTable.Register<Cells.AdHocAxisViewCell, ViewModels.Adhoc.Edit.Cells.AdhocAxisCellModel>();
            adHocTable.Register<Account.AccountTextField, ViewModels.Account.AccountEntryCellModel>();
            adHocTable.Register<Settings.Cells.SwitchCell, ViewModels.Settings.Cells.SwitchCellModel>();
            adHocTable.Register<Cells.AdHocLabelViewCell, ViewModels.Adhoc.Edit.Cells.AdhocLabelCellModel>();
        }

        public Task Initialize()
        {
            if (ViewModel.NavigationType == NavigationType.Modal)
            {
                // The cancel item exists only for modal navigation, and its command comes from the
                // view model.
                ToolbarItems.Add(new ToolbarItem() { Text = VelreBex.Resx.AppResources.EditAdhoc_BarButtonTitle_Cancel, Command = ViewModel.CancelCommmand, Priority = 0 });
            }
            return Task.CompletedTask;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so the load repeats when the user returns to the
            // page.
            await ViewModel.LoadDatabase().ConfigureAwait(false);
        }
    }
}
