using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using VelreBex.Server;
using VelreBex.Model.Item;
using VelreBex.Helper;
using VelreBex.Cache.Theme;
using VelreBex.Cache.ItemCache;
using VelreBex.Resx;
using ValsaNix.Models.Items;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Reports;
using ValsaNix.ViewModels.Items.Filter;
using ValsaNix.ViewModels.Adhoc;
using Splat;
using PropertyChanged;
using VelreBex.Server.Session;
using ValsaNix.ViewModels.Settings;
using static ValsaNix.Extensions.StringExtensions;
using ValsaNix.ViewModels.Document;
using ValsaNix.ViewModels.Search.Filter;
using ValsaNix.ViewModels.Search.FuzzySearch;
using VelreBex;

[assembly:Dependency(typeof(ValsaNix.ViewModels.Items.ItemsViewModel))]
namespace ValsaNix.ViewModels.Items
{
    // Item View Model
    [AddINotifyPropertyChangedInterface]
    public class ItemsViewModel : IItemsViewModel, ISplitNavigationModel, IEnableLogger
    {
        private object defaultReportSettingLockObject = new object();
        private int defaultReportOpened = 0; // Use int for Interlocked which op. only support int, long or ref

        private ItemsViewModel pushedViewModel;
        private Group pushedGroup;
        private bool isLoading;
        private IItemWrapper lastSelectedItem; // only used as workaround for Xam.Forms bug on Android

        public event EventHandler<AppShellViewModel.ItemsViewState> ViewStateChanged; // Informationen zum ViewState für den AppShellViewModel weitergeben

        public SplitNavigationType SplitNavigationType { get; } = SplitNavigationType.StackOnMaster;

        // public properties
        /// <summary>
        /// Returns all items.
        /// </summary>
        /// <value>The items.</value>
        public ObservableCollection<IItemWrapper> Items { get; set; }

        /// <summary>
        /// Returns search model for this view model.
        /// </summary>
        /// <value>The items.</value>
        public SearchModel SearchModel { get; set; } = new SearchModel();

        /// <summary>
        /// Returns item history cache handler.
        /// </summary>
        /// <value>The history cache handler.</value>
        public ICacheItemHandler HistoryHandler { get; set; }

        /// <summary>
        /// List of filter options.
        /// </summary>
        public IList<string> FilterItems { get; set; } = Enum.GetNames(typeof(AppShellViewModel.FilterItemsOptions)).Select(c => ("Filter_" + c).Translated()).ToList();

        /// <summary>
        /// Item filter to use on this viewmodel.
        /// </summary>
        public IFilter Filter { get; set; }

        /// <summary>
        /// Returns true if the tab bar is visible, otherwise false.
        /// </summary>
        public bool TabbarVisible { get; set; } = true;

        /// <summary>
        /// Returns flyout behaviour.
        /// </summary>
        public FlyoutBehavior FlyoutBehavior => Device.RuntimePlatform == Device.Android ? (TabbarVisible ? FlyoutBehavior.Flyout : FlyoutBehavior.Disabled) : FlyoutBehavior.Disabled;

        /// <summary>
        /// Returns item reorganizer command.
        /// </summary>
        /// <value>The refresh command.</value>
        public IReorganizeItems Reorganizer { get; set; }

        public ICommand LogoutCommand { get; private set; } = null;

        public ICommand NavigateToSettingsCommand { get; private set; } = null;

        /// <summary>
        /// AppShellViewModel VM needs to be fullfiled before this VM.
        /// </summary>
        /// <value>The add adhoc command.</value>
        public ICommand AddAdhocCommand { get; set; }

        /// <summary>
        /// Returns refresh command.
        /// </summary>
        /// <value>The refresh command.</value>
        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// Returns true if view is refreshing, otherwise false.
        /// </summary>
        /// <value>The refresh command.</value>
        public bool IsRefreshing { get; set; } = false;

        public Color GridBackgroundColor => Color.FromHex("F5F5F5");

        /// <summary>
        /// Actions on the Favorites list can change which entries belong to it, so that list
        /// reloads afterwards.
        /// </summary>
        public bool ShouldReloadAfteAction => SelectedFilter == AppShellViewModel.FilterItemsOptions.Favorites;

        public ICommand ChangeFilterCommand { get; set; }

        /// <summary>
        /// Returns server instance.
        /// </summary>
        /// <value>The server.</value>
        public IRemoteServer Server { get; set; }

        /// <summary>
        /// Returns true of server connection has write access, otherwise false.
        /// </summary>
        /// <value>The server write access.</value>
        public bool HasWriteAccess { get; set; }

        /// <summary>
        /// Returns offline mode status.
        /// </summary>
        /// <value>The offline mode status.</value>
        public bool IsOffline { get; set; }

        /// <summary>
        /// The search box is hidden offline.
        /// </summary>
        public SearchBoxVisibility SearchBoxVisibility => IsOffline ? SearchBoxVisibility.Hidden : SearchBoxVisibility.Collapsible;

        /// <summary>
        /// Offline uses red. Otherwise the color is one legible on the theme's top bar background.
        /// </summary>
        public Color PageTitleColor => IsOffline ? Color.Red : Locator.Current.GetService<IThemeHandler>().CurrentTheme.TopBarBackgroundColor.LegibilTextColor();

        public string PageTitle => IsOffline ? "Offline Mode" : Title;

        public bool IsPageAvailable { get; set; } = true;

        // no Items section

        /// <summary>
        /// Returns empty image for no item section.
        /// </summary>
        /// <value>The empty image.</value>
        public ImageSource EmptyImage { get; set; }

        /// <summary>
        /// Returns empty title for no item section.
        /// </summary>
        /// <value>The empty title.</value>
        public string EmptyTitle { get; set; }

        /// <summary>
        /// Returns empty text for no item section.
        /// </summary>
        /// <value>The empty text.</value>
        public string EmptyText { get; set; }

        /// <summary>
        /// Returns empty button title for no item section.
        /// </summary>
        /// <value>The empty button.</value>
        public string EmptyButtonTitle { get; set; }

        /// <summary>
        /// The button is hidden when its title is null or empty.
        /// </summary>
        public bool EmptyButtonVisible => !string.IsNullOrEmpty(EmptyButtonTitle);

        /// <summary>
        /// Returns empty button command for no item section.
        /// </summary>
        /// <value>The empty button command.</value>
        public ICommand EmptyButtonCommand { get; set; }

        /// <summary>
        /// Returns true if no item section is visible, otherwise false.
        /// </summary>
        /// <value>The no item section visibility.</value>
        public bool IsEmptyVisible { get; set; } = false;

        public bool ItemsAreaVisible => !IsEmptyVisible;

        /// <summary>
        /// Shown in the grid when the folder has no items.
        /// </summary>
        public string GridEmptyMessage => AppResources.ItemsGrid_EmptyMessage;

        public NavigationType NavigationType => NavigationType.Stack; // push different ViewModel on stack when selelcted item is group

        public AppShellViewModel.FilterItemsOptions SelectedFilter { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Returns ViewState of this viewmodel.
        /// </summary>
        /// <value>Returns ViewState.</value>
        public AppShellViewModel.ItemsViewState ViewState { get; set; }

        /// <summary>
        /// The selected item.
        /// </summary>
        public IItemWrapper SelectedItem { get; set; }

        public ICommand ChildDisappeared { get; set; }

        /// <summary>
        /// Collection of menu items which are assigned to view which uses this VM.
        /// </summary>
        /// <value>The menu items.</value>
        public IEnumerable<ToolbarItem> MenuItems { get; set; }

        public int DefaultReportOpened { get => defaultReportOpened; set {
                // An unchanged value is ignored.
                if(defaultReportOpened == value)
                {
                    return;
                }
                defaultReportOpened = value;
            }
        }

        public ItemsViewModel()
        {
            // Dependency resolve ItemsViewModel        
            SearchModel.ViewModel = this;
            // Each instance gets its own fuzzy search filter that searches SearchModel.Items.
            SearchModel.Filter = new FuzzySearchFilter(new FuzzySearch());
        }

        ~ItemsViewModel()
        {
            this.Log().Info("ItemsViewModel " + Title + " gets destoryed!");
        }

        public void UpdateItems(Group root, bool isLoading)
        {
            this.isLoading = isLoading;

            // Filtering and wrapping run off the UI thread. Only the Items assignments are posted
            // to the main thread.
            Task.Run(async () => { 
            if (root == null)
            {
                // A null root clears the list and returns early, leaving the empty notice and the
                // default report untouched.
                Action clearItems = () => Items = new ObservableCollection<IItemWrapper>();
                Device.BeginInvokeOnMainThread(clearItems);

                return;
            }

            IEnumerable<Base> filteredItems;

            if (root.Elements != null)
            {
                // Filter must be set before UpdateItems is called. A group with null Elements
                // yields an empty list.
                filteredItems = await this.Filter.FilterAsync(root.Elements);
            }
            else
            {
                filteredItems = new List<Base>();
            }
            
            // The search works on the filtered, unwrapped elements.
            SearchModel.Items = filteredItems;

                var wrapped = Reorganizer.GetList(filteredItems, Server);

                foreach (var item in wrapped)
                {
                    // Each entry gets its own action menu. ShouldReload is read at build time, so
                    // it is true only while the Favorites filter was active.
                    var model = new ActionMenuViewModel
                    {
                        ItemWrapper = item,
                        Server = Server,
                        OtherItems = filteredItems,
                        ShouldReload = ShouldReloadAfteAction
                    };

                    item.LongPressCommand = new Command(() => model.Show());
                    item.ContextActions = model.GetMenuItems();
                }

                Action showItems = () =>
                {
                    // A fresh collection replaces the old one, so entries from the previous update
                    // never remain.
                    Items = new ObservableCollection<IItemWrapper>();
                    foreach (var wrap in wrapped)
                    {
                        Items.Add(wrap);
                    }
                };

                Device.BeginInvokeOnMainThread(showItems);

                // The empty notice appears only for an empty result that is not still loading. A
                // loading update with no entries hides it.
                if (!wrapped.Any() && !this.isLoading)
            {
                    IsEmptyVisible = true;
            }
            else
            {
                    IsEmptyVisible = false;
            }
            // Passes a refresh on to an open subfolder. If no new entry has the pushed group's id,
            // or the match is not a Group, the child keeps its old items.
            if (pushedViewModel != null)
            {
                    // The parent's wrapped entries are matched by the pushed group's ItemId.
                    Group group = wrapped.FirstOrDefault(i => i.Id == pushedGroup.ItemId)?.BaseItem as Group;
                if (group != null)
                {
                    pushedViewModel.Filter = Filter;
                    pushedViewModel.UpdateItems(group, isLoading);
                }
            }

            // Runs after every update, including the nested update of a child.
            OpenDefaultReportIfAvailble(root);
            });
        }


        /// <summary>
        /// When the SelectedFilter changed, this method should be called.
        /// </summary>
        public void OnSelectedFilterChanged()
        {
            // Setting the child's SelectedFilter runs its own change handler, so a filter change
            // passes down through every pushed level.
            ChangeFilterCommand?.Execute(SelectedFilter);

            if (pushedViewModel != null)
            {
                pushedViewModel.SelectedFilter = SelectedFilter;
            }
        }

        public void OnViewStateChanged()
        {
            // notify AppShellViewModel
            ViewStateChanged?.Invoke(this, ViewState);
            // notify subChild if there is any
            if (pushedViewModel != null)
            {
                // Runs the child's OnViewStateChanged, so the state reaches the AppShellViewModel
                // again from each level.
                pushedViewModel.ViewState = ViewState;
            }
        }

        public void OnAddAdhocCommandChanged()
        {
            // notify subChild if there is any
            if (pushedViewModel != null)
            {
                // Passed down the chain of pushed levels in the same way as the filter.
                pushedViewModel.AddAdhocCommand = AddAdhocCommand;
            }
        }

        public void OnIsRefreshingChanged()
        {
            // notify subChild if there is any
            if (pushedViewModel != null)
            {
                // Passed down the chain of pushed levels in the same way as the filter.
                pushedViewModel.IsRefreshing = IsRefreshing;
            }
        }

        public void OnSelectedItemChanged()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // On Android, selecting the same entry twice in a row is ignored until
            // ClearCachedSelectedItem resets lastSelectedItem.
            if (Device.RuntimePlatform == Device.Android)
            {
                // Workaround for Bug https://github.com/xamarin/Xamarin.Forms/issues/6569
                if (lastSelectedItem == SelectedItem)
                {
                    // Setting null runs this method again, and it returns at the null check.
                    SelectedItem = null;
                    return;
                }

                lastSelectedItem = SelectedItem;
            }

            var navigationService = Locator.Current.GetService<INavigationService>();

            switch (SelectedItem.ItemType)
            {
                case ItemType.Group:
                    // The child gets the parent's handlers, filter and view state. It copies the
                    // default report flag, so a report opened from this level is not opened again
                    // from the subfolder.
                    pushedGroup = SelectedItem.BaseItem as Group;
                    // create DetailView Page
                    pushedViewModel = new ItemsViewModel
                    {
                        Title = pushedGroup.Name,
                        Filter = Filter,
                        Reorganizer = Reorganizer,
                        RefreshCommand = RefreshCommand,
                        HistoryHandler = HistoryHandler,
                        IsRefreshing = IsRefreshing,
                        Server = Server,
                        TabbarVisible = false,
                        AddAdhocCommand = AddAdhocCommand,
                        ViewState = ViewState,
                        ViewStateChanged = ViewStateChanged,
                        FilterItems = new List<string>(),
                        // to get rid of pushedViewModel
                        ChildDisappeared = new Command(() => { pushedGroup = null; pushedViewModel = null; }),
                        DefaultReportOpened = DefaultReportOpened
                    };
                    // set items
                    pushedViewModel.UpdateItems(pushedGroup, false);
                    // Navigate
                    navigationService.NavigateTo(pushedViewModel);
                    break;
                case ItemType.Report:
                // Both report types open in the same web view.
                case ItemType.Frameset:
                    var reportViewModel = new ReportWebViewModel(Server, SelectedItem.BaseItem as VelreBex.Model.Item.Report);
                    navigationService.NavigateTo(reportViewModel);
                    break;
                case ItemType.AdhocReport:
                    var adhocViewModel = new AdHocTabBarViewModel(SelectedItem.BaseItem as AdhocReport, Server, null);
                    navigationService.NavigateTo(adhocViewModel);
                    break;
                case ItemType.StoredViews:
                    var userAdhocViewModel = new AdHocTabBarViewModel(SelectedItem.BaseItem, Server, null);
                    navigationService.NavigateTo(userAdhocViewModel);
                    break;
                case ItemType.Document:
                    DocumentViewModel documentViewModel = new DocumentViewModel
                    {
                        Server = Server,
                        Document = SelectedItem.BaseItem as VelreBex.Model.Item.Document
                    };
                    navigationService.NavigateTo(documentViewModel);
                    break;
            }

            // Folders are never recorded in the history. The history update is not awaited, so
            // navigation does not wait for it.
            if (SelectedItem.ItemType != ItemType.Group)
            {
                HistoryHandler.UpdateAsync<CacheItem>(SelectedItem.ItemType, SelectedItem.Id);
            }

            // Clearing lets the same entry be chosen again. The re-entered call returns at the
            // null check.
            SelectedItem = null;
        }

        public void ClearCachedSelectedItem()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // workaround for Xam.Forms Bug - https://github.com/xamarin/Xamarin.Forms/issues/6569
                lastSelectedItem = null; // ensures that on Android when "Back" button is pressed it can navigate
            }
        }

        public void OnIsOfflineChanged()
        {
            if (IsOffline)
            {
                // ShellTitleColor is an application-wide resource, so this changes the title color
                // on every page, not just this one.
                Application.Current.Resources["ShellTitleColor"] = Color.Red;
            }
            else
            {
                Application.Current.Resources["ShellTitleColor"] = Locator.Current.GetService<IThemeHandler>().CurrentTheme.TopBarBackgroundColor.LegibilTextColor();
            }
        }

        public void NavigateToItem(string itemId)
        {
            // Searches only the entries at this level. Items must already be set, and an unknown
            // id does nothing.
            var item = Items.FirstOrDefault(c => c.Id == itemId);

            if (item != null)
            {
                SelectedItem = item;
            }
        }

        private void OpenDefaultReportIfAvailble(Group root)
        {
            // No default report is opened while the app runs in the background, and the flag is
            // left unchanged for the next update.
            if (VelreBex.VelreBex.IsInBackground)
            {
                return;
            }

            lock (defaultReportSettingLockObject)
            {
                try
                {
                    // The default report is opened only once, only in an online session, only when
                    // reports are among the listed types, and only when the folder has any
                    // elements. A null root or null AllElements skips the search.
                    if (DefaultReportOpened == 0 && Server.SessionHandler.Session is OnlineSession && Reorganizer.ItemTypes.ToList().Contains(ItemType.Report) && root != null && root.AllElements != null && root.AllElements.Count() > 0)
                    {
                        var defaultReport = root.AllElements.FirstOrDefault(item =>
                        {
                            if ((item is VelreBex.Model.Item.Report report) && (report.Tags?.Contains("default_report") == true))
                            {
                                return true;
                            }

                            return false;
                        });

                        // Skips opening while a modal page is shown. The flag stays 0, so a later
                        // update can try again.
                        if (defaultReport != null && Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                        {
                            // Exchange writes 1 and returns the previous value, so only the first
                            // caller to see 0 opens the report. The check at the top of the
                            // condition alone could let two updates both pass.
                            if (Interlocked.Exchange(ref defaultReportOpened, 1) == 0) // threadsafe boolean flag
                            {
                                // Setting SelectedItem runs OnSelectedItemChanged through the
                                // PropertyChanged.Fody naming convention. That opens the report
                                // view and records the report in the history.
                                SelectedItem = new ItemWrapper<VelreBex.Model.Item.Report>(Server, (VelreBex.Model.Item.Report)defaultReport);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // nothing to do, then no default report is found or no reports exist
                }
            }
        }

        private async Task DismissPushedViewModel()
        {

            if (pushedViewModel != null)
            {
                // Dismisses the deepest level first, then navigates back from this level's child.
                await pushedViewModel.DismissPushedViewModel();
                await Locator.Current.GetService<INavigationService>().NavigateBackFrom(pushedViewModel);
            }
        }

    }
}
