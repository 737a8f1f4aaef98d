/*
 * Hosts the app's three tabs (reports, ad hoc reports, documents) and gives each tab a localized
 * title. Initialize has to run after ViewModel is set: it gives each tab page its items view model
 * from the shell view model, uses it as the page's binding context and initializes the page. It
 * then installs an offline-mode command that closes all open pages and routes to the document tab.
 */
using System.Linq;
using System.Threading.Tasks;

namespace ValsaNix.Shell {
    
    
    public partial class AppShell : global::Xamarin.Forms.Shell, ValsaNix.Navigation.INavigationView<ValsaNix.ViewModels.AppShellViewModel> {
        private ValsaNix.ViewModels.AppShellViewModel viewModel;
        
        public AppShell() {
            this.InitializeComponent();
            this.reportTab.Title = VelreBex.Resx.AppResources.TabItemReports;
            this.adhocTab.Title = VelreBex.Resx.AppResources.TabItemAdHocReports;
            this.documentTab.Title = VelreBex.Resx.AppResources.TabItemDocuments;
        }
        public ValsaNix.ViewModels.AppShellViewModel ViewModel
        {
            get => viewModel;
            set
            {
                // Setting the same view model again changes nothing and raises no change
                // notification.
                if (Equals(viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged();
            }
        }
        public System.Threading.Tasks.Task Initialize()
        {
            // The "as" cast gives null when the property is not an ItemsViewModel, so that page
            // gets a null view model and binding context.
            this.reportPage.ViewModel = this.ViewModel.ReportItemsViewModel as ValsaNix.ViewModels.Items.ItemsViewModel;
            this.reportPage.BindingContext = this.reportPage.ViewModel as ValsaNix.ViewModels.Items.ItemsViewModel;
            this.reportPage.Initialize();
            this.adhocPage.ViewModel = this.ViewModel.AdhocItemsViewModel as ValsaNix.ViewModels.Items.ItemsViewModel;
            this.adhocPage.BindingContext = this.adhocPage.ViewModel as ValsaNix.ViewModels.Items.ItemsViewModel;
            this.adhocPage.Initialize();
            this.documentPage.ViewModel = this.ViewModel.DocumentsItemsViewModel as ValsaNix.ViewModels.Items.ItemsViewModel;
            this.documentPage.BindingContext = this.documentPage.ViewModel as ValsaNix.ViewModels.Items.ItemsViewModel;
            this.documentPage.Initialize();

            this.ViewModel.EnterOfflineMode = new Xamarin.Forms.Command(() =>
            {
                // BeginInvokeOnMainThread returns at once, so the command finishes before the
                // navigation below completes.
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Modal pages are popped one at a time without animation until none remain;
                    // only then is the stack reset to its root.
                    while (this.Navigation.ModalStack.Any())
                    {
                        await this.Navigation.PopModalAsync(false);
                    }

                    await this.Navigation.PopToRootAsync(false);

                    await this.NavigateToDocumentTab();
                });
            });

            return Task.CompletedTask;
        }
        public async Task NavigateToDocumentTab()
        {
            // The leading "//" makes this an absolute route made of the current shell item, the
            // document tab and that tab's current section; false turns off animation.
            await this.GoToAsync($"//{this.CurrentItem.Route}/{this.documentTab.Route}/{this.documentTab.CurrentItem.Route}", false);
        }
    }
}
