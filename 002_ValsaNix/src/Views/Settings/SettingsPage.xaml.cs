/*
 * Maps each cell model type to the view cell that draws it in the settings table, then holds the
 * SettingsViewModel assigned through ViewModel and raises PropertyChanged only when it changes;
 * Initialize has no work to do.
 */
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Settings;
using ValsaNix.ViewModels.Settings.Cells;
using ValsaNix.Views.Account;
using ValsaNix.Views.Settings.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.Settings
{
    /// <summary>
    /// Settings of the logged-in account, shown as a table of the view model's sections.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, INavigationView<SettingsViewModel>
    {
        private SettingsViewModel viewModel;

        public SettingsPage()
        {
            InitializeComponent();

            // These calls run after InitializeComponent, which creates settingsTable, and before
            // any view model is assigned.
            settingsTable.Register<LogoCell, LogoCellModel>();
            // The name is qualified because Xamarin.Forms also has a SwitchCell, which the using
            // directives bring into scope.
            settingsTable.Register<Cells.SwitchCell, SwitchCellModel>();
            settingsTable.Register<SecuritySettings, AccountSecurityCellModel>();
            settingsTable.Register<InformationCell, InformationCellModel>();
            settingsTable.Register<ButtonCell, ButtonCellModel>();
            settingsTable.Register<DetailCell, DetailCellModel>();
        }

        /// <inheritdoc />
        public SettingsViewModel ViewModel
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

        /// <inheritdoc />
        public Task Initialize()
        {
            // The task is already complete, so a caller awaiting it goes on at once.
            return Task.CompletedTask;
        }
    }
}
