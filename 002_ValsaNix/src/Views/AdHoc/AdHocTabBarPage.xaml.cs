/*
 * Hosts the ad hoc views as tabs of one page and ties them to a single view model. The constructor
 * puts the Android tab bar at the bottom and turns off swiping between tabs. Initialize must run
 * after ViewModel is set: it hands each child page its part of the view model and binds MenuItems,
 * whose changes rebuild the page's toolbar. Leaving the page saves and unsubscribes from sleep
 * notices unless a modal is showing another page.
 */
using System.Linq;
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace ValsaNix.Views.AdHoc
{
    public partial class AdHocTabBarPage : Xamarin.Forms.TabbedPage, INavigationView<AdHocTabBarViewModel>
    {
        public static readonly BindableProperty MenuItemsProperty = BindableProperty.Create(nameof(MenuItems), typeof(System.Collections.Generic.IList<ToolbarItem>), typeof(AdHocTabBarPage), null, BindingMode.OneWay);

        private AdHocTabBarViewModel viewModel;

        public AdHocTabBarPage()
        {
            InitializeComponent();
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);
        }

        public System.Collections.Generic.IList<ToolbarItem> MenuItems
        {
            get { return (System.Collections.Generic.IList<ToolbarItem>)GetValue(MenuItemsProperty); }
            set
            {
                if (Equals(MenuItems, value))
                    return;
                SetValue(MenuItemsProperty, value);
                OnPropertyChanged();
            }
        }

        public AdHocTabBarViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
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
            // ViewModel must be non-null here; the three chart tabs share one chart view model, so
            // they share its state.
            adhocGridPage.BindingContext = ViewModel.GridViewModel;
            barChartPage.BindingContext = ViewModel.ChartViewModel;
            lineChartPage.BindingContext = ViewModel.ChartViewModel;
            pieChartPage.BindingContext = ViewModel.ChartViewModel;
            adhocMapPage.BindingContext = ViewModel.MapViewModel;

            // Binds MenuItems to a ToolbarItems path on the page's binding context, so each new
            // list reaches the toolbar through OnPropertyChanged.
            this.SetBinding(AdHocTabBarPage.MenuItemsProperty, nameof(ToolbarItems));
            return Task.CompletedTask;
        }

        protected override void OnDisappearing()
        {
            // Otherwise the orientation problem appears 
            // See https://forums.xamarin.com/discussion/59873/android-landscape
            // @see https://stackoverflow.com/questions/57447326/xamarin-forms-origication-issue-when-use-modal-page-on-tabbedpage-or-detailpag
            var page = Navigation.ModalStack.Any()
                ? Navigation.ModalStack.LastOrDefault() as NavigationPage
                : null;
            // A null page means either no modal or a top modal that is not a NavigationPage;
            // saving is skipped only while a modal NavigationPage shows some other page, such as a
            // modal editor opened over the tabs.
            if (page == null || page?.CurrentPage == this)
            {
                ViewModel.Save(false);
                ViewModel.UnsubcribeSleepNotify();
            }
            base.OnDisappearing();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == AdHocTabBarPage.MenuItemsProperty.PropertyName)
            {
                ToolbarItems.Clear();
                foreach (var i in MenuItems)
                {
                    ToolbarItems.Add(i);
                }
            }
        }
    }
}
