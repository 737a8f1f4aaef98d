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

        ReportDocumentViewModel den;
        public ReportDocumentViewModel ViewModel
        {
            get { return den; }
            set
            {
                // Skip the same instance so PropertyChanged fires only when the view model
                // actually changes.
                if (Equals(den, value))
                {
                    return;
                }

                den = value;

                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Nothing to prepare here, so callers awaiting initialization continue at once.
        /// </summary>
        public Task Initialize()
        {
            return Task.CompletedTask;
        }
    }
}
