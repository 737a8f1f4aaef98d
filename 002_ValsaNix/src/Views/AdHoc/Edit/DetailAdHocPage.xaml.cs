/*
 * Page for a DetailAdHocViewModel, which the navigation side assigns through ViewModel; the
 * constructor sets up the XAML and the table's cell type.
 */
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using ValsaNix.Views.AdHoc.Edit.Cells;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValsaNix.Views.AdHoc.Edit
{
    public partial class DetailAdHocPage : ContentPage, INavigationView<DetailAdHocViewModel>
    {
        private DetailAdHocViewModel viewModel;
        public DetailAdHocPage()
        {
            InitializeComponent();
            detailTable.Register<CheckMarkViewCell, CheckMarkCellModel>();
        }

        public DetailAdHocViewModel ViewModel { get => viewModel; set {
                // Assigning an equal view model returns early, so no PropertyChanged is raised.
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            } }

        public Task Initialize()
        {
            // Nothing to load, so awaiting callers continue at once.
            return Task.CompletedTask;
        }
    }
}
