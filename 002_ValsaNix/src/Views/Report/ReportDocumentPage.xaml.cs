/*
 * Content page exposing a report document view model for navigation; assigning a different model
 * raises a property-change notification, and initialization completes at once.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

using ValsaNix.Navigation;

using ValsaNix.ViewModels.Report;

namespace ValsaNix.Views.Report
{
    public partial class ReportDocumentPage : ContentPage, INavigationView<ReportDocumentViewModel>
    {
        public ReportDocumentPage()
        {
            InitializeComponent();
        }

        ReportDocumentViewModel viewModel;
        public ReportDocumentViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Reassigning an equal model, or null over null, returns early, so no redundant
                // notification fires.
                if (Equals(viewModel, value))
                {
                    return;
                }

                viewModel = value;

                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public Task Initialize()
        {
            // An already-completed task lets callers await initialization without any asynchronous
            // work.
            return Task.CompletedTask;
        }
    }
}
