/*
 * Hands the page's platform-specific web view, picker and outer layout to its view model, forwards
 * appearing, disappearing and report-selection events to it, and flips the outer stack between
 * horizontal and vertical on resize. Initialize has to run before the first size change, since
 * only Initialize sets outerStackLayout.
 */
#pragma warning disable 1591

namespace ValsaNix.Views.Report {
    
    
    /// <summary>
    /// ReportWebViewPage
    /// </summary>
    public partial class ReportWebViewPage : global::Xamarin.Forms.ContentPage, ValsaNix.Navigation.INavigationView<ValsaNix.ViewModels.Reports.ReportWebViewModel> {
        
        /// <summary>
        /// Set by Initialize to the iOS or Android outer stack; OnSizeAllocated changes its
        /// orientation.
        /// </summary>
        private Xamarin.Forms.StackLayout outerStackLayout;

        private ValsaNix.ViewModels.Reports.ReportWebViewModel viewModel;
        
        public ReportWebViewPage() {
            this.InitializeComponent();
        }

        public ValsaNix.ViewModels.Reports.ReportWebViewModel ViewModel {
            get => viewModel;
            set {
                // Assigning an equal value returns early, so no PropertyChanged is raised.
                if (object.Equals(this.viewModel, value))
                    return;

                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public System.Threading.Tasks.Task Initialize() {
            // Each platform hands over its own named controls; only iOS supplies size callbacks,
            // which read contentView's dimensions when called. Other platforms leave everything
            // unset.
            switch (Xamarin.Forms.Device.RuntimePlatform) {
                case Xamarin.Forms.Device.iOS:
                    ViewModel.ReportWebView = this.cookieWebView;
                    ViewModel.ContentPageHeight = () => contentView.Height;
                    ViewModel.ContentPageWidth = () => contentView.Width;
                    outerStackLayout = this.outerStack;
                    ViewModel.ReportSelectorPicker = this.picker;
                    break;
                case Xamarin.Forms.Device.Android:
                    ViewModel.ReportWebView = this.cookieWebViewAndroid;
                    outerStackLayout = this.outerStackAndroid;
                    ViewModel.ReportSelectorPicker = this.picker;
                    break;
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }

        public void OnItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
            // The cast expects each tapped item to be an ActiveReportNode; any other type throws
            // InvalidCastException.
            var item = (VelreBex.Model.Report.ActiveReportNode) e.Item;
            ViewModel.SelectActiveReport(item);

        }

        protected void Handle_SelectedIndexChanged(object sender, System.EventArgs e) {
            var reportPicker = (Xamarin.Forms.Picker) sender;
            int selectedIndex = reportPicker.SelectedIndex;

            // SelectedIndex is -1 when nothing is selected; the bounds check skips that case and
            // any index beyond ActiveReportList.
            if (selectedIndex >= 0 && selectedIndex < ViewModel.ActiveReportList.Count) {
                ViewModel.SelectActiveReport(ViewModel.ActiveReportList[selectedIndex]);
            }
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            ViewModel.OnPageDissapearing();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            ViewModel.OnPageAppearing();
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
            // The 0.5 tolerance ignores sub-unit jitter: stored 400 and new 400.3 does nothing,
            // while 400 to 700 updates. Width greater than height counts as landscape; a square
            // size stays vertical.
            if (!ValsaNix.ViewModels.Reports.ReportWebViewModel.NearlyEqual(ViewModel.ScreenWidth, width, 0.5) || !ValsaNix.ViewModels.Reports.ReportWebViewModel.NearlyEqual(ViewModel.ScreenHeight, height, 0.5)) {
                ViewModel.ScreenWidth = width;
                ViewModel.ScreenHeight = height;
                if (width > height) {
                    outerStackLayout.Orientation = Xamarin.Forms.StackOrientation.Horizontal;
                } else {
                    outerStackLayout.Orientation = Xamarin.Forms.StackOrientation.Vertical;
                }
                // Called after the stored size and orientation are updated, so the view model sees
                // the new values.
                ViewModel.OrientationChanged();
            }
        }
    }
}

#pragma warning restore 1591
