/*
 * Drives the main shell screen. It builds three item tabs (reports, ad hoc reports, documents)
 * that share one refresh, filter-change and view-state flow, and it wires them to a remote server
 * once Server is assigned. Server events feed the tabs: item changes push new content, rights
 * changes set the ad hoc add command, and connection changes switch between online and offline
 * state. UpdateFilter is the shared step that rebuilds every tab's filter from the selected option
 * and the offline flag, re-pushes the current content and refreshes the empty-state texts. Before
 * going to the startup screen, the shell detaches from the server and account setting events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Exception.Cache;
using VelreBex.Exception.Session;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.Session;
using VelreBex.Server.User;
using ValsaNix.Extensions;
using ValsaNix.Models.Account;
using ValsaNix.Models.Items;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Edit;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.Items.Filter;
using ValsaNix.ViewModels.Items.FilterSelector;
using ValsaNix.ViewModels.Items.HistoryHandler;
using ValsaNix.ViewModels.Login;
using ValsaNix.ViewModels.Report;
using ValsaNix.ViewModels.Settings;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.ViewModels.Startup;
using ValsaNix.ViewModels.TabBar;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using PropertyChanged;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValsaNix.ViewModels
{
    /// <summary>
    /// The PropertyChanged attribute weaves change notification into the public setters, so each
    /// equality guard below stops an unchanged value from raising a notification.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class AppShellViewModel : IMainViewModel, IEnableLogger
    {
        /// <summary>
        /// Both toolbar items are built once in the constructor and reused for every server
        /// assignment, so the shell and the iOS tabs share the same instances.
        /// </summary>
        private readonly ToolbarItem settingsItem;
        private readonly ToolbarItem logoutItem;

        /// <summary>
        /// Held as ICommand but always constructed as an AsyncCommand, which lets
        /// ChangeStateOfSettingCommand cast it to toggle IsEnabled. It starts disabled until a
        /// connection change enables it.
        /// </summary>
        private readonly ICommand settingsCommand;

        /// <summary>
        /// Backing field for Server, null until the setter first runs. The event handlers read it
        /// after the setter has subscribed them to that server's events.
        /// </summary>
        private IRemoteServer server;

        /// <summary>
        /// Grid or list layout shared by all three tabs; ViewStateChanged keeps them in step.
        /// </summary>
        public enum ItemsViewState
        {
            Grid,
            List
        }

        /// <summary>
        /// Applied to every tab at once. AllItems adds no extra filter, while Favorites and History
        /// each add one in UpdateFilter and choose their own empty-state texts.
        /// </summary>
        public enum FilterItemsOptions
        {
            AllItems,
            Favorites,
            History
        }



        public AppShellViewModel()
        {
            // Registered lazily, so the WebViewReference instance is created only when first
            // resolved, and later resolutions return that same instance.
            Locator.CurrentMutable.RegisterLazySingleton<WebViewReference>(() => new WebViewReference());

            var accountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
            AccountSetting = accountSettingManager.CurrentAccountSetting;
            // Later setting changes rerun the filter and reload items through
            // AccountSettingChanged; LeaveForStartup drops this subscription through
            // RemoveAllEvents.
            accountSettingManager.CurrentAccountSettingChanged += AccountSettingChanged;

            // The command parameter must be a boxed FilterItemsOptions or the cast throws.
            // Choosing the option already selected does nothing, so UpdateFilter runs only on a
            // real change.
            Command changeFilterCommand = new Command(filter =>
            {
                FilterItemsOptions filterOption = (FilterItemsOptions)filter;
                if (filterOption != selectedOption)
                {
                    selectedOption = filterOption;
                    UpdateFilter();
                }
            });

            // One refresh command serves all three tabs. Any exception from UserReload, including
            // one raised while server is still null, is logged rather than thrown back to the
            // view.
            Command refreshCommand = new Command(() =>
            {
                try
                {
                    server.ItemResource.UserReload();
                }
                catch (Exception e)
                {
                    this.Log().Error("Execution of RefreshCommand in AppShellViewModel faced an exception: " + e.Message);
                }
            });

            var logoutCommand = new AsyncCommand(async () =>
            {
                await Logout();
            });

            // Each run builds a fresh SettingsViewModel from the active account and the stored
            // setting for the current server user, then navigates to it.
            settingsCommand = new AsyncCommand(async () =>
            {
                Analytics.TrackEvent("Item - Settings");
                this.Log().Info("Navigate To Settings...");

                var accountManager = Locator.Current.GetService<IAccountManager>();
                Models.Account.Account account = accountManager.ActiveAccount;
                var accountSetting = Locator.Current.GetService<IAccountSettingManager>()
                                            .GetAccountSetting(Server.User.Identifier);
                var settingsModel = new SettingsViewModel(account, accountSetting, Server);

                await Locator.Current.GetService<INavigationService>().NavigateTo(settingsModel);
            }) { IsEnabled = false };

            // Logout has priority 0 and settings priority 1; the Server setter hands both out as
            // the menu.
            logoutItem = new ToolbarItem
            {
                Text = AppResources.ToolbarItem_Logout,
                IconImageSource = "Logout",
                Priority = 0,
                Command = logoutCommand
            };
            settingsItem = new ToolbarItem
            {
                Text = AppResources.Settings_PageTitle,
                IconImageSource = "Settings",
                Priority = 1,
                Command = settingsCommand
            };

            // Each tab gets its own reorganizer over the item types it groups and its own history
            // handler, which is initialized only once Server is set. viewState is Grid here
            // because field initializers run before the constructor body.
            ReportItemsViewModel = new ItemsViewModel
            {
                Title = AppResources.Settings_Report_SectionTitle,
                RefreshCommand = refreshCommand,
                ViewState = viewState, 
                ChangeFilterCommand = changeFilterCommand, 
                Reorganizer = new ReorganizeItems(new List<ItemType> { ItemType.Frameset, 
                                                                       ItemType.Report,
                                                                       ItemType.Alias }),
                HistoryHandler = new ItemHistoryHandler(ItemType.Frameset)
            };
            // Ad hoc tab: groups ad hoc reports, aliases and stored views, and keeps its history
            // under the ad hoc report type.
            AdhocItemsViewModel = new ItemsViewModel
            {
                Title = AppResources.Settings_Ad_hoc_Repots_SectionTitle,
                RefreshCommand = refreshCommand,
                ViewState = viewState,
                ChangeFilterCommand = changeFilterCommand,
                Reorganizer = new ReorganizeItems(new List<ItemType> { ItemType.AdhocReport, 
                                                                       ItemType.Alias,
                                                                       ItemType.StoredViews }),
                HistoryHandler = new ItemHistoryHandler(ItemType.AdhocReport)
            };
            // Document tab: groups documents and aliases, and keeps its history under the document
            // type.
            DocumentsItemsViewModel = new ItemsViewModel
            {
                Title = AppResources.TabItemDocuments,
                RefreshCommand = refreshCommand,
                ViewState = viewState,
                ChangeFilterCommand = changeFilterCommand,
                Reorganizer = new ReorganizeItems(new List<ItemType>{ ItemType.Document, 
                                                                           ItemType.Alias }),
                HistoryHandler = new ItemHistoryHandler(ItemType.Document)
            };

            // Any tab switching between grid and list raises ViewStateChanged, which pushes the
            // new state to all three tabs.
            ReportItemsViewModel.ViewStateChanged += ViewStateChanged;
            AdhocItemsViewModel.ViewStateChanged += ViewStateChanged;
            DocumentsItemsViewModel.ViewStateChanged += ViewStateChanged;

            // Runs with no server yet: content is null and refreshing is false, so the tabs get
            // their filters and empty texts before any items arrive. The three tabs must already
            // exist at this point.
            UpdateFilter();
        }

        /*Navigation Type*/

        public NavigationType NavigationType => NavigationType.Replace;

        /*Server*/

        public IRemoteServer Server
        {
            get => server;
            set
            {
                // Assigning the same server is a no-op, so handlers are never attached twice to
                // one server.
                if (Equals(server, value))
                    return;

                // Detach from the previous server first so that its events stop reaching this
                // shell.
                if (server != null)
                {
                    server.ConnectionHandler.ConnectionChanged -= ConnectionChanged;
                    server.ItemResource.OnChange -= ItemsChanged;
                    server.UserRightsResource.OnChange -= UserRightsChanged;
                }
         
                server = value;

                // Tabs receive the server first, then their history handlers are initialized with
                // the user's identifier string, so each history is kept per user.
                TabViewModels.ForEach(vm => vm.Server = server);
                IEnumerableExtensions.ForEach(TabViewModels, vm => vm.HistoryHandler.Initialize(server.User.Identifier.ToString()));

                // A new list is made on each assignment. On iOS the same list is also put on each
                // tab; on other platforms only the shell holds it.
                List<ToolbarItem> menuItems = new List<ToolbarItem>{ settingsItem, logoutItem };
                MenuItems = menuItems;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    TabViewModels.ForEach(vm => vm.MenuItems = menuItems);
                }
                

                if (server != null)
                {
                    server.ConnectionHandler.ConnectionChanged += ConnectionChanged;
                    server.ItemResource.OnChange += ItemsChanged;
                    server.UserRightsResource.OnChange += UserRightsChanged;
                }


                // Refilters and re-pushes items from the new server's current content.
                UpdateFilter();
            }
        }

        /*Items*/

        public IItemsViewModel ReportItemsViewModel
        {
            get => reportItemsViewModel;
            set
            {
                if (Equals(reportItemsViewModel, value))
                    return;

                reportItemsViewModel = value;
            }
        }

        public IItemsViewModel AdhocItemsViewModel
        {
            get => adhocItemsViewModel;
            set
            {
                if (Equals(adhocItemsViewModel, value))
                    return;

                adhocItemsViewModel = value;
            }
        }

        public IItemsViewModel DocumentsItemsViewModel
        {
            get => documentsItemsViewModel;
            set
            {
                if (Equals(documentsItemsViewModel, value))
                    return;

                documentsItemsViewModel = value;
            }
        }

        /// <summary>
        /// Built anew on every read, always in report, ad hoc, document order, so a tab replaced
        /// through its setter is picked up on the next read.
        /// </summary>
        private IItemsViewModel[] TabViewModels => new[] { ReportItemsViewModel, AdhocItemsViewModel, DocumentsItemsViewModel };
        private ItemsViewState viewState = ItemsViewState.Grid;
        /// <summary>
        /// Example: the document tab switches to List while viewState is Grid. viewState becomes
        /// List, and all three tabs, including the sender, are set to List. A repeated List is
        /// ignored.
        /// </summary>
        private void ViewStateChanged(object sender, ItemsViewState state)
        {
            if (state != viewState)
            {
                viewState = state;
                TabViewModels.ForEach(vm => vm.ViewState = viewState);
            }
        }

        /// <summary>
        /// Every tab receives the same root group and filters it itself. IsRefreshing follows
        /// whether the user started the reload, and the loading flag tells each tab that content is
        /// still coming.
        /// </summary>
        private void ItemsChanged(object sender, ContentState<Group>.Update update)
        {
            IEnumerableExtensions.ForEach(TabViewModels, vm =>
            {
                vm.IsRefreshing = update.New.IsUserInitiated;
                vm.UpdateItems(update.New.Content, update.New.State == VelreBex.Resource.State.Loading);
            });

            // DisplayError runs only for an exception that differs from the one in the previous
            // state, so a repeated equal exception shows no second alert. A RequestException for
            // an invalid session is passed over here without an alert.
            if (update.New.Exception != null && !Equals(update.New.Exception, update.Old?.Exception))
            {
                if (update.New.Exception is RequestException requestException && requestException.Reason == RequestException.ErrorReason.InvalidSession)
                    return;
                DisplayError(update.New.Exception);
            }
        }

        /// <summary>
        /// The update's content is not read. On any rights change, only the ad hoc tab gets an add
        /// command and the other two lose theirs. The empty texts are then rebuilt so the ad hoc
        /// empty button picks up the command.
        /// </summary>
        private void UserRightsChanged(object sender, ContentState<UserRights>.Update update)
        {
            ReportItemsViewModel.AddAdhocCommand = null;
            DocumentsItemsViewModel.AddAdhocCommand = null;
            AdhocItemsViewModel.AddAdhocCommand = new AsyncCommand(async () =>
            {
                Analytics.TrackEvent("Item - New Adhoc");
                var adhocEditModel = new EditAdHocViewModel(Server);
                // When the edit screen hands back a new item, the ad hoc tab's selection is set to
                // a wrapper around that item and the server passed with it.
                adhocEditModel.OpenItem = async (newAdhocItem, server) => 
                {
                    AdhocItemsViewModel.SelectedItem = new ItemWrapper<Base>(server, newAdhocItem);
                };
                await Locator.Current.GetService<INavigationService>().NavigateTo(adhocEditModel);

            });
            UpdateEmptyText();
        }

        /*Menu*/
        public IEnumerable<ToolbarItem> MenuItems
        {
            get => menuItems;
            set
            {
                if (Equals(menuItems, value))
                    return;

                menuItems = value;
            }
        }

        /*Settings*/

        public AccountSetting AccountSetting 
        {
            get => accountSetting; 
            private set 
            {
                if (Equals(accountSetting, value))
                    return;

                accountSetting = value; 
            } 
        }

        /*Proceed Offline*/

        public ICommand EnterOfflineMode
        {
            get => enterOfflineMode;
            set
            {
                if(Equals(enterOfflineMode, value))
                    return;

                enterOfflineMode = value;
            }
        }

        /* Private fields */

        private FilterItemsOptions selectedOption = FilterItemsOptions.AllItems;
        private AccountSetting accountSetting;
        private ICommand enterOfflineMode;

        /*Items*/

        private IItemsViewModel reportItemsViewModel;
        private IItemsViewModel adhocItemsViewModel;
        private IItemsViewModel documentsItemsViewModel;
        private IEnumerable<ToolbarItem> menuItems;

        /// <summary>
        /// Rereads the current setting instead of using the event argument, refilters with it, and
        /// then asks the server's item resource to reload.
        /// </summary>
        private void AccountSettingChanged(object sender, object e)
        {
            var accountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
            AccountSetting = accountSettingManager.CurrentAccountSetting;
            UpdateFilter();
            server.ItemResource.Reload(true);
        }

        /// <summary>
        /// oldOffline is captured first, so the tab-wide offline updates below run only when the
        /// state actually flips. The settings command is updated for every connection value.
        /// </summary>
        private void ConnectionChanged(object sender, Connection connection)
        {
            bool oldOffline = isOffline;
            ChangeStateOfSettingCommand(connection);
            switch (connection)
            {
                case Connection.Reachable:
                    this.Log().Info("Going to Online Mode");
                    isOffline = false;
                    // If the connection handler holds a LoginException, the error is shown, and
                    // once that dialog task completes the shell leaves for startup.
                    if (Server.ConnectionHandler.LoginError is LoginException loginException)
                    {
                        LoginViewModel.DisplayLoginError(loginException)
                            .ContinueWith(_ =>
                            {
                                LeaveForStartup();
                            });
                    }
                    break;
                case Connection.LoggedIn:
                    isOffline = false;
                    // The version alert waits until the group hierarchy task finishes, while the
                    // root id check runs at once without waiting for either.
                    ShowGroupHierarchyIfNeeded()
                        .ContinueWith(_ =>
                        {
                            ValidateBackEndVerionAndDisplayAlert();
                        });              
                    ValidateRootIdWithGroupHierarchies();
                    break;
                case Connection.Offline:
                    isOffline = true;
                    this.Log().Info("Going to Offline Mode");
                    // Going offline leaves for startup only when a setting exists and disallows
                    // offline mode; with no setting the shell stays.
                    if (AccountSetting != null && !AccountSetting.OfflineMode)
                        LeaveForStartup();
                    break;
            }
            if (oldOffline != isOffline)
            {
                UpdateEmptyText();
                // Tab updates are queued to the main thread. Report and ad hoc pages are marked
                // unavailable while offline and documents stay available; UpdateFilter then adds
                // or drops the offline filter.
                Locator.Current.GetService<IXamarinFormsDevice>().BeginInvokeOnMainThread(() =>
                {
                    TabViewModels.ForEach(vm => vm.IsOffline = isOffline);

                    ReportItemsViewModel.IsPageAvailable = !isOffline;
                    AdhocItemsViewModel.IsPageAvailable = !isOffline;
                    UpdateFilter();
                    if (isOffline)
                    {
                        // EnterOfflineMode is optional and runs only on the switch into offline
                        // state.
                        EnterOfflineMode?.Execute(this);
                    }
                });
            }
        }

        /*Update Empty Text*/

        private void UpdateEmptyText()
        {
            // Picks each tab's empty-state image, title and text from the selected option; the
            // offline check at the end then overrides the document tab.
            switch (selectedOption)
            {
                case FilterItemsOptions.AllItems:
                    // With device filtering on, the empty report tab offers a button that turns
                    // the filter off and saves the setting through the account setting manager.
                    if (AccountSetting.FilterByDevice)
                    {
                        ReportItemsViewModel.EmptyImage = "NoOptimized";
                        ReportItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Report_Filter_Empty_Title;
                        ReportItemsViewModel.EmptyText = AppResources.ItemsGrid_Report_Filter_Empty_Text;
                        ReportItemsViewModel.EmptyButtonTitle = AppResources.ItemsGrid_Report_Filter_Empty_Button;
                        ReportItemsViewModel.EmptyButtonCommand = new Command(() =>
                        {
                            var accountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
                            AccountSetting.FilterByDevice = false;
                            accountSettingManager.ReplaceAccountSettings(AccountSetting.Identifier, AccountSetting);
                        });
                    }
                    else
                    {
                        ReportItemsViewModel.EmptyImage = "NoReports";
                        ReportItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Report_Empty_Title;
                        ReportItemsViewModel.EmptyText = AppResources.ItemsGrid_Report_Empty_Text;
                        ReportItemsViewModel.EmptyButtonTitle = null;
                    }
                    AdhocItemsViewModel.EmptyImage = "NoReports";
                    AdhocItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Adhoc_Empty_Title;
                    AdhocItemsViewModel.EmptyText = AppResources.ItemsGrid_Adhoc_Empty_Text;
                    // The ad hoc empty button reuses AddAdhocCommand, so it appears only after
                    // UserRightsChanged has set that command.
                    if (AdhocItemsViewModel.AddAdhocCommand != null)
                    {
                        AdhocItemsViewModel.EmptyButtonTitle = AppResources.ItemsGrid_Adhoc_Empty_Button;
                        AdhocItemsViewModel.EmptyButtonCommand = AdhocItemsViewModel.AddAdhocCommand;
                    }
                    else
                    {
                        AdhocItemsViewModel.EmptyButtonTitle = null;
                        AdhocItemsViewModel.EmptyButtonCommand = null;
                    }
                    DocumentsItemsViewModel.EmptyImage = "NoDocuments";
                    DocumentsItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Documents_Empty_Title;
                    DocumentsItemsViewModel.EmptyText = AppResources.ItemsGrid_Documents_Empty_Text;
                    break;
                // Favorites uses one title and text for all tabs, while History below uses one
                // title with a separate text per tab.
                case FilterItemsOptions.Favorites:
                    ReportItemsViewModel.EmptyImage = "NoFavorite";
                    ReportItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Favorites_Empty_Title;
                    ReportItemsViewModel.EmptyText = AppResources.ItemsGrid_Favorites_Empty_Text;

                    AdhocItemsViewModel.EmptyImage = "NoFavorite";
                    AdhocItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Favorites_Empty_Title;
                    AdhocItemsViewModel.EmptyText = AppResources.ItemsGrid_Favorites_Empty_Text;

                    DocumentsItemsViewModel.EmptyImage = "NoFavorite";
                    DocumentsItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Favorites_Empty_Title;
                    DocumentsItemsViewModel.EmptyText = AppResources.ItemsGrid_Favorites_Empty_Text;
                    break;
                case FilterItemsOptions.History:
                    ReportItemsViewModel.EmptyImage = "NoReports";
                    ReportItemsViewModel.EmptyTitle = AppResources.ItemsGrid_History_Empty_Title;
                    ReportItemsViewModel.EmptyText = AppResources.ItemsGrid_History_Reports_Empty_Text;

                    AdhocItemsViewModel.EmptyImage = "NoReports";
                    AdhocItemsViewModel.EmptyTitle = AppResources.ItemsGrid_History_Empty_Title;
                    AdhocItemsViewModel.EmptyText = AppResources.ItemsGrid_History_Adhoc_Empty_Text;

                    DocumentsItemsViewModel.EmptyImage = "NoDocuments";
                    DocumentsItemsViewModel.EmptyTitle = AppResources.ItemsGrid_History_Empty_Title;
                    DocumentsItemsViewModel.EmptyText = AppResources.ItemsGrid_History_Documents_Empty_Text;
                    break;
            }

            // Runs after the switch, so the offline texts win for the document tab whichever
            // option is selected.
            if (isOffline)
            {
                DocumentsItemsViewModel.EmptyImage = "NoOffline";
                DocumentsItemsViewModel.EmptyTitle = AppResources.ItemsGrid_Offline_Empty_Title;
                DocumentsItemsViewModel.EmptyText = AppResources.ItemsGrid_Offline_Empty_Text;
            }
        }

        /*Filter*/

        private bool isOffline = false;

        /// <summary>
        /// Rebuilds each tab's filter from scratch: always a type filter, plus one for Favorites or
        /// History, plus an offline filter. Example: History while offline gives the report tab
        /// [ItemType, History, Offline], which CombineFilter joins. Each selector gets its tab's
        /// own history handler, so history matches that tab.
        /// </summary>
        private void UpdateFilter()
        {
            ReportItemsViewModel.SelectedFilter = selectedOption;
            AdhocItemsViewModel.SelectedFilter = selectedOption;
            DocumentsItemsViewModel.SelectedFilter = selectedOption;

            // Report filters match framesets and reports, ad hoc filters match ad hoc reports and
            // stored views, and document filters match documents.
            var reportFilterSelector = new FilterSelector(new[] { ItemType.Frameset, ItemType.Report }, ReportItemsViewModel.HistoryHandler);
            var adhocFilterSelector = new FilterSelector(new[] { ItemType.AdhocReport, ItemType.StoredViews }, AdhocItemsViewModel.HistoryHandler);
            var documentsFilterSelector = new FilterSelector(new[] { ItemType.Document }, DocumentsItemsViewModel.HistoryHandler);

            // base filter
            var reportFilterList = new List<IFilter> { reportFilterSelector.GetFilter(FilterType.ItemType)};
            var adhocFilterList = new List<IFilter> { adhocFilterSelector.GetFilter(FilterType.ItemType)};
            var documentsFilterList = new List<IFilter> { documentsFilterSelector.GetFilter(FilterType.ItemType)};

            // add additional filter
            switch (selectedOption)
            {
                case FilterItemsOptions.Favorites:
                    reportFilterList.Add(reportFilterSelector.GetFilter(FilterType.Favorite));
                    adhocFilterList.Add(adhocFilterSelector.GetFilter(FilterType.Favorite));
                    documentsFilterList.Add(documentsFilterSelector.GetFilter(FilterType.Favorite));
                    break;
                case FilterItemsOptions.History:
                    reportFilterList.Add(reportFilterSelector.GetFilter(FilterType.History));
                    adhocFilterList.Add(adhocFilterSelector.GetFilter(FilterType.History));
                    documentsFilterList.Add(documentsFilterSelector.GetFilter(FilterType.History));
                    break;
            }

            if (isOffline)
            {
                reportFilterList.Add(reportFilterSelector.GetFilter(FilterType.Offline));
                adhocFilterList.Add(adhocFilterSelector.GetFilter(FilterType.Offline));
                documentsFilterList.Add(documentsFilterSelector.GetFilter(FilterType.Offline));
            }

            // combine filters
            ReportItemsViewModel.Filter = new CombineFilter(reportFilterList);
            AdhocItemsViewModel.Filter = new CombineFilter(adhocFilterList);
            DocumentsItemsViewModel.Filter = new CombineFilter(documentsFilterList);

            // update items
            var root = server?.ItemResource.ContentState.Content;
            bool refreshing = server?.ItemResource.ContentState.State == VelreBex.Resource.State.Loading;
            ReportItemsViewModel.UpdateItems(root, refreshing);
            AdhocItemsViewModel.UpdateItems(root, refreshing);
            DocumentsItemsViewModel.UpdateItems(root, refreshing);
            UpdateEmptyText();
        }

        /// <summary>
        /// Runs only for an online session whose user has no RootId. The group hierarchy screen
        /// opens modally, and its Done command closes it before saving the chosen setting. Any
        /// failure there is logged, and the shell leaves for startup.
        /// </summary>
        private async Task ShowGroupHierarchyIfNeeded()
        {
            if (Server != null && string.IsNullOrEmpty(Server.User.RootId) && Server.SessionHandler.Session is IOnlineSession onlineSession)
            {
                var manager = Locator.Current.GetService<IAccountSettingManager>();
                var setting = manager.GetAccountSetting(Server.User.Identifier);
                var model = new GroupHierarchyViewModel(Server, setting);
                var navigation = Locator.Current.GetService<INavigationService>();

                model.NavigationType = NavigationType.Modal;
                model.Done = new AsyncCommand(async () => 
                {
                    try 
                    {
                        var settingManager = Locator.Current.GetService<IAccountSettingManager>();
                        await navigation.NavigateBackFrom(model);
                        // If navigating back throws, this save is skipped and the catch below
                        // takes over.
                        settingManager.ReplaceAccountSettings(setting.Identifier, setting);
                    }
                    catch (Exception ex)
                    {
                        this.Log().Warn("Exception: " + ex?.ToString());
                        await LeaveForStartup();
                    }
                });

                await navigation.NavigateTo(model);
            }
        }
        /// <summary>
        /// RootId is read as parts split on '-'. Example: for 'g1-h2-root', group 'g1' is looked
        /// up, then hierarchy 'h2' inside it. If either is missing, RootId becomes the first
        /// group's id, '-', that group's first hierarchy id and '-root'. The check is skipped when
        /// RootId is empty or no groups are listed.
        /// </summary>
        private void ValidateRootIdWithGroupHierarchies()
        {
            if (Server != null && !string.IsNullOrEmpty(Server.User.RootId) && Server.SessionHandler.Session is IOnlineSession onlineSession && onlineSession.ReportGroups != null && onlineSession.ReportGroups.Count > 0)
            {
                string[] groupHierachyComponenets = Server.User.RootId.Split('-');
                var reportGroupIndex = onlineSession.ReportGroups.IndexOf(g => g.Id == groupHierachyComponenets[0]);
                if (reportGroupIndex < 0)
                {
                    string newGroupHierarchyROOT = onlineSession.ReportGroups[0].Id + "-" + onlineSession.ReportGroups[0].Hierarchies[0].Id + "-root";
                    ResetRootId(newGroupHierarchyROOT);
                    return;
                }
                var reportHierachyIndex = onlineSession.ReportGroups[reportGroupIndex].Hierarchies.IndexOf(h => h.Id == groupHierachyComponenets[1]);
                if (reportHierachyIndex < 0)
                {
                    string newGroupHierarchyROOT = onlineSession.ReportGroups[0].Id + "-" + onlineSession.ReportGroups[0].Hierarchies[0].Id + "-root";
                    ResetRootId(newGroupHierarchyROOT);
                    return;
                }
            }
        }

        /// <summary>
        /// Example: 2020.3 or 2021.0 on a V1 back end shows the legacy alert, while 2020.2 does
        /// not. Analytics records the back end and version for any OnlineSession, whether or not
        /// the alert shows.
        /// </summary>
        private void ValidateBackEndVerionAndDisplayAlert()
        {
            if (Server != null && Server.SessionHandler.Session is OnlineSession onlineSession)
            {
                if (((onlineSession.MajorVersion > 2020) || (onlineSession.MajorVersion == 2020 && onlineSession.MinorVersion >= 3)) &&
                    Server.SessionHandler.BackEndVersion == VelreBex.Server.SessionHandler.BackEndVersion.V1)
                {
                    var dialogs = Locator.Current.GetService<IUserDialogs>();
                    dialogs.AlertAsync(AppResources.Legacy_Mobile_Backend_Alert_Message, AppResources.Legacy_Mobile_Backend_Alert_Title);

                }

                Analytics.TrackEvent("Mobile - Backend Version", new Dictionary<string, string>
                {
                    {"mobile-backend version", Server.SessionHandler.BackEndVersion == VelreBex.Server.SessionHandler.BackEndVersion.V1 ? "v1" : "v2"},
                    {"major, minor version", onlineSession.MajorVersion.ToString() + "." + onlineSession.MinorVersion.ToString()}
                });
            }
        }

        /// <summary>
        /// Changes the live user and the current account setting together, then persists the
        /// setting through the manager.
        /// </summary>
        private void ResetRootId(string rootId)
        {
            Server.User.RootId = rootId;
            AccountSetting.RootId = rootId;
            var accountSettingManager = Locator.Current.GetService<IAccountSettingManager>();
            accountSettingManager.ReplaceAccountSettings(AccountSetting.Identifier, AccountSetting);

        }

        /// <summary>
        /// Every exception is reported to crash tracking. Only login, request and cache exceptions
        /// also get an alert; others produce no dialog. The first matching case wins.
        /// </summary>
        private async Task DisplayError(Exception exception)
        {
            Crashes.TrackError(exception);
            var dialogs = Locator.Current.GetService<IUserDialogs>();
            switch (exception)
            {
                case LoginException _:
                    await dialogs.AlertAsync(AppResources.Error_ItemsLoading_Failed_LoginError, AppResources.Error_ItemsLoading_Failed_Title);
                    break;
                case RequestException _:
                    await dialogs.AlertAsync(AppResources.Error_ItemsLoading_Failed_RequestError, AppResources.Error_ItemsLoading_Failed_Title);
                    break;
                case CacheException _:
                    await dialogs.AlertAsync(AppResources.Error_ItemsLoading_FromCacheError, AppResources.Error_ItemsLoading_Failed_Title);
                    break;
            }
        }

        /// <summary>
        /// A missing server or user makes isDemoAccount false through the ?? fallback. The cast
        /// works because settingsCommand is always an AsyncCommand.
        /// </summary>
        private void ChangeStateOfSettingCommand(Connection connection)
        {
            Device.BeginInvokeOnMainThread(() => {
                // Settings stay disabled for the demo account. For every other account they are
                // enabled only while Offline or ValidOnline. The check runs on the main thread, as
                // do the other UI updates made from connection changes.
                bool isDemoAccount = Server?.User?.Identifier.Equals(new Guid(LandingPage.LandingPageViewModel.DemoIdentifier)) ?? false;
                if (!isDemoAccount &&
                    (connection == Connection.Offline || connection == Connection.LoggedIn))
                {
                    (settingsCommand as AsyncCommand).IsEnabled = true;
                }
                else
                {
                    (settingsCommand as AsyncCommand).IsEnabled = false;
                }
            });
        }

        /*Logout*/

        private async Task Logout()
        {
            // Only SAML users fetch a logout URL. A failed fetch leaves the URL empty, and logout
            // continues.
            Analytics.TrackEvent("Item - Logout");
            this.Log().Info("Logging out...");

            var logoutUrl = string.Empty;
            if (Server.User is ISamlUser samlUser)
            {
                try
                {
                    var response = await Server.FetchRequest<VelreBex.Model.SamlLogoutUrl>(new RequestSamlLogoutUrl(), false);
                    logoutUrl = response.LogoutUrl;
                }
                catch
                {
                    this.Log().Warn("Tried to fetch SAML logout URLbut wasn't logged in as SAML user.");
                }
            }

            // With a URL, the SAML logout page is shown and logout waits on its Wait task. Errors,
            // including a malformed URL rejected by the Uri constructor, are logged and skipped.
            if (!string.IsNullOrEmpty(logoutUrl))
            {
                try
                {
                    var logoutModel = new SamlLogoutViewModel { Url = new Uri(logoutUrl) };
                    var ns = Locator.Current.GetService<INavigationService>();

                    await ns.NavigateTo(logoutModel);
                    await logoutModel.Wait;
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex.Message);
                }
            }

            // The shell first detaches and navigates to startup, and only then is the server
            // logged out.
            await LeaveForStartup();
            Server.Logout();
        }

        /// <summary>
        /// Account setting events are removed before leaving, so setting changes no longer reach
        /// this screen; nor do the events of this server's connection handler and resources, which
        /// outlive this screen.
        /// </summary>
        private Task LeaveForStartup()
        {
            // Callers in ConnectionChanged discard the returned navigation task, while Logout and
            // the group hierarchy Done command await it.
            Locator.Current.GetService<IAccountSettingManager>().RemoveAllEvents();
            server.ConnectionHandler.ConnectionChanged -= ConnectionChanged;
            server.ItemResource.OnChange -= ItemsChanged;
            server.UserRightsResource.OnChange -= UserRightsChanged;
            return Locator.Current.GetService<INavigationService>().NavigateTo(new StartupViewModel());
        }
    }
}
