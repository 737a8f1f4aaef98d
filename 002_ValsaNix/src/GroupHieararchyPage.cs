/*
 * Hosts a group hierarchy view model, registering picker cells with its table when constructed and
 * raising a change notification when a different view model is assigned.
 */
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Settings.Cells;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.Views.Settings.Cells;
using System.Threading.Tasks;

namespace ValsaNix
{
    public partial class GroupHieararchyPage : INavigationView<GroupHierarchyViewModel>
    {
        private GroupHierarchyViewModel viewModel;

        public GroupHieararchyPage()
        {
            InitializeComponent();
            // Pairs PickerCellModel items with PickerCell views for the table.
            table.Register<PickerCell, PickerCellModel>();
        }

        public GroupHierarchyViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // An equal value, including null replacing null, returns early so no redundant
                // notification fires.
                if (object.Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }

        public Task Initialize()
        {
            // Nothing to load, so initialization completes at once.
            return Task.CompletedTask;
        }
    }
}
