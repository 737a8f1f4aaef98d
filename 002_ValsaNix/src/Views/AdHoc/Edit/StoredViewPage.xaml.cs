/*
 * Code-behind for a page that links check-mark cell models to their cells in its detail table and
 * raises a change notification whenever a different view model is assigned.
 */
using System.Threading.Tasks;
using ValsaNix.Extensions;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using ValsaNix.Views.AdHoc.Edit.Cells;
using Xamarin.Forms.Xaml;

namespace ValsaNix.Views.AdHoc.Edit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoredViewPage : INavigationView<StoredViewViewModel>
    {       
        private StoredViewViewModel viewModel;

        public StoredViewPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because that call creates detailTable from the
            // XAML.
            detailTable.Register<CheckMarkViewCell, CheckMarkCellModel>();
        }

        public StoredViewViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Equal values return early, so assigning the same view model again raises no
                // notification.
                if (Equals(viewModel, value)) return;
                viewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The page has no setup work, so it returns a task that is already complete.
        /// </summary>
        public Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
