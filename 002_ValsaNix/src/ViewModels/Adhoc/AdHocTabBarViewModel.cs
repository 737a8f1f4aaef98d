/*
 * Shows one ad hoc report or stored view across grid, chart and map tabs, and writes the user's
 * changes back to the server. The constructor works out which of the two kinds it holds, wires the
 * commands and calls Init, which subscribes ReportChanged to the server resource for that item.
 * ReportChanged updates Report or StoredView and the loading state. OnReportChanged and
 * OnStoredViewChanged decode the item into View, and OnViewChanged subscribes DataChanged to an
 * ExecuteView resource, which feeds the three child view models. Nothing in this class calls those
 * three public On…Changed methods. Edits made on child pages come back through UpdateView, and
 * Save runs on close, on sleep and after every edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using VelreBex.Cache.Server;
using VelreBex.Helper;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Resource;
using VelreBex.Resx;
using VelreBex.Server;
using VelreBex.UnifiedView;
using VelreBex.UnifiedView.DatabaseServer;
using VelreBex.UnifiedView.Model;
using VelreBex.UnifiedView.Request;
using ValsaNix.Extensions;
using ValsaNix.Helpers;
using ValsaNix.Models.Account;
using ValsaNix.Models.AdHoc;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Adhoc.Charts;
using ValsaNix.ViewModels.Adhoc.Edit;
using Splat;
using Xamarin.Forms;
using Base = VelreBex.Model.Item.Base;
using State = VelreBex.Resource.State;
using StoredView = VelreBex.Model.Item.StoredView;

namespace ValsaNix.ViewModels.Adhoc
{
    // ReSharper disable once InheritdocConsiderUsage
    public class AdHocTabBarViewModel : ISplitNavigationModel, IEnableLogger, INotifyPropertyChanged
    {
        #region Private

        /// <summary>
        /// Falls back to a FormsDeviceWrapper when none is passed; it is used to marshal command
        /// enable states onto the main thread and is handed to every AsyncCommand.
        /// </summary>
        private readonly IXamarinFormsDevice formsDevice;
        /// <summary>
        /// Subscription to the report or stored view item; Init detaches ReportChanged from the old
        /// resource before replacing it, so the handler is never attached twice.
        /// </summary>
        private IResource<Base> reportResource;
        /// <summary>
        /// Subscription to the executed data of the current View; OnViewChanged swaps it whenever
        /// View is rebuilt.
        /// </summary>
        private IResource<ViewData> viewResource;
        /// <summary>
        /// Set only in the constructor; it picks the branch in Save and UpdateView and decides
        /// whose name the edit and filter pages copy.
        /// </summary>
        private AdhocReportType reportType;
        /// <summary>
        /// Kept in a field so UnsubcribeSleepNotify can detach the very delegate that was attached.
        /// </summary>
        private EventHandler<ContentState<UserRights>.Update> userRightsChanged;


        #endregion

        #region Multi-Navigation

        public SplitNavigationType SplitNavigationType { get; } = SplitNavigationType.ReplaceOnDetail;

        #endregion

        #region Constructor

        public AdHocTabBarViewModel(Base report, IRemoteServer remoteServer, IXamarinFormsDevice formsDevice = null)
        {
            this.Info("[ADHOC]: Starting Adhoc report...");

            this.formsDevice = formsDevice ?? new FormsDeviceWrapper();

            GridViewModel = new AdhocViewModel
            {
                Selected = new Command(async (model) =>
                {
                    var rights = remoteServer.UserRightsResource.ContentState.Content;

                    // Only header cells with a non-blank name and a nonzero indent toggle; after
                    // the expand/collapse the data resource is force-reloaded so DataChanged
                    // redraws the grid.
                    if (model is GridHeaderCellModel header && !string.IsNullOrWhiteSpace(header.Element.Name) &&
                        header.Element.Indent != 0)
                    {
                        this.Info($"[ADHOC]: Expand/Collapsing element {header.Element}");

                        await View.ExpandCollapse(DatabaseServer, header.Element, false);
                        await viewResource.Reload(true);
                    }
                })
            };
            
            ChartViewModel = new ChartViewModel();
            MapViewModel = new AdhocMapViewModel();
            Server = remoteServer;
            DatabaseServer = new DatabaseServer { Server = remoteServer };

            // Any other item type leaves both Report and StoredView null, so Init subscribes to
            // nothing.
            switch (report)
            {
                case AdhocReport adhocReport:
                    Report = adhocReport;

                    reportType = AdhocReportType.Adhoc;

                    break;

                case StoredView storedView:
                    StoredView = storedView;

                    reportType = AdhocReportType.StoredView;

                    break;
            }

            // The page is popped first and saved afterwards, so a slow or failing save does not
            // block leaving the page.
            CloseCommand = new Command(async () =>
            {
                var navigationService = Locator.Current.GetService<INavigationService>();

                await navigationService.NavigateBackFrom(this);

                await Save();
            });

            // Swap, edit and filter start disabled; ChangeToolBarItems_EnableState turns them on
            // once a view is loaded and its shape allows it.
            SwapAxises = new AsyncCommand(async () =>
            {
                SwapAxisesInView();
            }, this.formsDevice)
            {
                IsEnabled = false
            };

            ToogleMicrochart = new Command(() =>
            {
                GridViewModel.ToggleMicrocharts();
            });

            OpenEditAdHocPage = new AsyncCommand(async () =>
            {
                await NavigateToEditAdHocPage();

            }, this.formsDevice)
            {
                IsEnabled = false
            };

            OpenFilterPage = new AsyncCommand(async () =>
            {
                await NavigateToFilterPage();
            }, this.formsDevice)
            {
                IsEnabled = false
            };

            // Needs Server and Report or StoredView to be assigned already, which is why it runs
            // after the switch above.
            Init();

            // Each rights change rebuilds the same four toolbar items, ordered by Priority 1 to 4,
            // and replaces ToolbarItems with a fresh list instead of mutating the old one; the
            // rights content itself is not consulted here.
            remoteServer.UserRightsResource.OnChange += userRightsChanged = (sender, e) =>
            {
                // Setup ToolBar Items

                var tmpToolbarItems = new List<ToolbarItem>();

                tmpToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "Microcharts",
                    Priority = 1,
                    Command = ToogleMicrochart

                });

                tmpToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "AdhocSwap",
                    Priority = 2,
                    Command = SwapAxises
                });

                tmpToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "AdhocFilter",
                    Priority = 3,
                    Command = OpenFilterPage

                });

                tmpToolbarItems.Add(new ToolbarItem
                {
                    IconImageSource = "AdhocEdit",
                    Priority = 4,
                    Command = OpenEditAdHocPage

                });

                ToolbarItems = tmpToolbarItems;
            };

            // This subscription and the rights handler stay attached until UnsubcribeSleepNotify
            // is called.
            Locator.Current.GetService<ISleepNotifier>().OnSleep += OnSleep;
        }

        #endregion

        #region Public

        public AdhocViewModel GridViewModel { get; private set; }

        public ChartViewModel ChartViewModel { get; private set; }
        
        public AdhocMapViewModel MapViewModel { get; private set; }
        public IList<ToolbarItem> ToolbarItems { get; private set; } = new List<ToolbarItem>();

        /// <summary>
        /// How to insert into NavigationController
        /// </summary>
        public NavigationType NavigationType => NavigationType.Stack;

        public ICommand CloseCommand { get; private set; }

        public ICommand SwapAxises { get; private set; }

        public ICommand ToogleMicrochart { get; private set; }

        public ICommand OpenEditAdHocPage { get; private set; }

        public ICommand OpenFilterPage { get; private set; }

        public Action ResetChildPageViewContent { get; set; }

        public IRemoteServer Server { get; private set; }

        public IDatabaseServer DatabaseServer { get; set; }

        public AdhocReport Report { get; private set; }

        public StoredView StoredView { get; private set; }

        public IUnifiedView View { get; set; }

        // ReSharper disable once InheritdocConsiderUsage
        public async Task Save(bool refreshCacheServer = false)
        {
            switch (reportType)
            {
                case AdhocReportType.Adhoc:

                    // Ad hoc reports are saved only when the user has the Write right, and missing
                    // rights count as no right; stored views are saved without this check.
                    if (Server.UserRightsResource.ContentState.Content?.Write ?? false)
                    {
                        this.Info("[ADHOC]: Saving...");

                        // Update encoded xml data and save
                        Report.UpdateContent(Base64Converter.Base64Encode(View.ToXml(false)));

                        // The name sent is the view's name when View is a UnifiedView with a
                        // non-null name, otherwise the report's name; e.g. report "Sales" with
                        // view name "Sales Q1" saves as "Sales Q1".
                        var saveRequest = new SaveItemRequest(Report, Server.User.RootId)
                        {
                            UnifiedView = View,
                            Name = View is UnifiedView unifiedView && unifiedView.Name != null
                                    ? Report.Name.Equals(unifiedView.Name) ? Report.Name : unifiedView.Name
                                    : Report.Name
                        };

                        // Failures are logged and shown to the user but not rethrown, so callers
                        // such as CloseCommand and OnSleep carry on.
                        try
                        {
                            await Server.FetchRequest(saveRequest, true);
                        }
                        catch (Exception e)
                        {
                            this.Error(e, "Saving report failed");

                            await UserDialogs.Instance.AlertAsync(AppResources.SavingReport_Failed_Error,
                                        AppResources.SavingReport_Failed_Error_Title);
                        }
                    }
                    
                    break;

                case AdhocReportType.StoredView:
                    // Stored view content is stored as plain XML, unlike the ad hoc branch which
                    // Base64-encodes it.
                    StoredView.UpdateContent(View.ToXml(false));

                    var request = new SaveStoredViewRequest(StoredView, Server.User.RootId);

                    try
                    {
                        await Server.FetchRequest(request, true);
                    }
                    catch (Exception e)
                    {
                        this.Error(e, "Saving report failed");

                        await UserDialogs.Instance.AlertAsync(AppResources.SavingReport_Failed_Error,
                            AppResources.SavingReport_Failed_Error_Title);
                    }
                    break;
            }

            // Update cache
            if (refreshCacheServer)
            {
                // Server is null-checked here although the branches above already dereference it.
                var resource = Server?.ItemResource;

                if (resource != null)
                {
                    // Forces a reload against only the servers that implement ICacheServer.
                    await resource.Reload(true, resource.Servers.Where(s => s is ICacheServer)
                        .ToArray());
                }
            }
        }

        /// <summary>
        /// Detaches both handlers added in the constructor; without this the sleep notifier and
        /// rights resource keep this view model alive and keep saving it.
        /// </summary>
        public void UnsubcribeSleepNotify()
        {
            Locator.Current.GetService<ISleepNotifier>().OnSleep -= OnSleep;
            Server.UserRightsResource.OnChange -= userRightsChanged;
        }
        
        public void Init()
        {
            // When both are set, Report wins; each branch re-subscribes ReportChanged to a
            // resource keyed by the user's root id and the item id.
            if (Report != null && Server != null)
            {
                this.Info("[ADHOC]: On Server changed");

                if (reportResource != null)
                {
                    reportResource.OnChange -= ReportChanged;
                }

                var request = new RetrieveItem
                {
                    RootId = Server.User.RootId,
                    ItemId = Report.ItemId
                };

                reportResource = Server.ResourceContainer.GetResource<Base>(request);
                reportResource.OnChange += ReportChanged;
            }
            else if (StoredView != null && Server != null)
            {
                if (reportResource != null)
                {
                    reportResource.OnChange -= ReportChanged;
                }

                var request = new RetrieveStoredView
                {
                    RootId = Server.User.RootId,
                    StoredViewId = StoredView.ItemId
                };

                reportResource = Server.ResourceContainer.GetResource<Base>(request);
                reportResource.OnChange += ReportChanged;

            }

        }

        public void OnReportChanged()
        {
            if (Report != null)
            {
                this.Info("[ADHOC]: On Report changed");

                // Ad hoc report content is Base64-encoded XML, whereas stored view content is
                // decoded directly in OnStoredViewChanged.
                var view = new UnifiedView(Base64Converter.FromBase64(Report.ViewContent));

                // handle adhoc reports which dont have set any guid.
                if (view.Guid == null)
                {
                    view.OverwriteGuid(null);
                }

                // View is replaced only when the decoded view differs from the current one, so an
                // unchanged reload keeps the existing View.
                if (!view.Equals(View))
                {
                    View = view;
                }
            }
        }

        public void OnStoredViewChanged()
        {
            if (StoredView != null)
            {
                this.Info("[ADHOC]: On StoreView changed");

                var view = new UnifiedView(StoredView.ViewContent);

                if (!view.Equals(View))
                {
                    View = view;
                }
            }
        }

        /// <summary>
        /// Rebinds the data subscription to the current View; if View or Server is null, the old
        /// handler is still removed but no new resource is fetched.
        /// </summary>
        public void OnViewChanged()
        {
            this.Info("[ADHOC]:On View changed!");

            // Remove old observer
            if (viewResource != null)
            {
                viewResource.OnChange -= DataChanged;
            }

            if (View != null && Server != null)
            {
                var request = new ExecuteView
                {
                    UnifiedView = View
                };

                viewResource = Server.ResourceContainer.GetResource<ViewData>(request);
                viewResource.OnChange += DataChanged;

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private

        private void SwapAxisesInView()
        {
            // Swapping is done on a copy that keeps the same Guid; View is replaced only when Swap
            // reports success, otherwise an alert is shown without being awaited.
            if (View is UnifiedView unifiedView)
            {
                var copyView = unifiedView.GetCopy(unifiedView.Guid);

                if (copyView.Swap())
                {
                    this.Info("[ADHOC]: Swap Axises");

                    View = copyView;
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(string.Empty, AppResources.Adhoc_SwappingAxises_Error);
                }
            }
        }

        /// <summary>
        /// The edit page works on a copy named after the report or stored view and opened modally;
        /// its result returns through UpdateView rather than by editing View in place.
        /// </summary>
        private async Task NavigateToEditAdHocPage()
        {
            if (View is UnifiedView view)
            {
                var viewClone = view.GetCopy(view.Guid);
                viewClone.Name = reportType == AdhocReportType.Adhoc ? Report.Name : StoredView.Name;

                var editAdHocViewModel = new EditAdHocViewModel(viewClone, Server, StoredView)
                {
                    NavigationType = NavigationType.Modal,
                    ViewChangedAction = async modifiedView =>
                    {
                        await UpdateView(modifiedView);
                    }
                };

                await Locator.Current.GetService<INavigationService>()?.NavigateTo(editAdHocViewModel);
            }
        }

        /// <summary>
        /// Same copy-and-callback pattern as the edit page, but the filter page gets no stored view
        /// and keeps its default navigation type.
        /// </summary>
        private async Task NavigateToFilterPage()
        {
            if (View is UnifiedView view)
            {
                var viewClone = view.GetCopy(view.Guid);
                viewClone.Name = reportType == AdhocReportType.Adhoc ? Report.Name : StoredView.Name;

                var viewModel = new DimensionSetViewModel(viewClone, Server)
                {
                    ViewChangedAction = async modifiedView =>
                    {
                        await UpdateView(modifiedView);
                    }
                };

                await Locator.Current.GetService<INavigationService>()?.NavigateTo(viewModel);
            }
        }

        /// <summary>
        /// Applies a view edited on a child page: an ad hoc report takes the view's name, and a
        /// stored view first settles its database and cube. Then View is replaced and the save is
        /// started with a cache refresh but not awaited, so this returns before the save finishes.
        /// </summary>
        private async Task UpdateView(UnifiedView unifiedView)
        {
            this.Info("[ADHOC]: Update view");

            switch (reportType)
            {
                case AdhocReportType.Adhoc:

                    Report.Name = unifiedView.Name;
                    break;

                case AdhocReportType.StoredView:

                    await ValidateDatabaseAndCubeOfStoredView(unifiedView);
                    break;
            }

            View = unifiedView;

            Save(refreshCacheServer: true);
        }

        private void ReportChanged(object sender, ContentState<Base>.Update update)
        {
            // Called on every update, so the buttons are disabled again while the item is
            // reloading.
            ChangeToolBarItems_EnableState();

            // Any state other than Loading hides the overlay, including a failed load.
            if (update.New.State == State.Loading)
            {
                GridViewModel.LoadingText = AppResources.Adhoc_Updating;
                GridViewModel.ShowLoading = true;
            }
            else
            {
                GridViewModel.ShowLoading = false;
            }

            this.Info("[ADHOC]: Report changed");

            // Replaces the held item only when the new content differs, so Report or StoredView
            // changes only on real updates.
            if (update.New.Content is AdhocReport model && !model.Equals(Report))
            {
                Report = model;
            }

            if (update.New.Content is StoredView storedViewModel && !storedViewModel.Equals(StoredView))
            {
                StoredView = storedViewModel;
            }
        }

        private void ChangeToolBarItems_EnableState()
        {
            // Runs on the main thread because it changes command state bound to the UI.
            formsDevice.BeginInvokeOnMainThread(() =>
            {
                //NOTE: Supporting only single row and single column for now.
                if (View is UnifiedView unifiedView && reportResource.ContentState.State != State.Loading)
                {
                    ((AsyncCommand)OpenEditAdHocPage).IsEnabled = unifiedView.Columns.Count == 1 && unifiedView.Rows.Count == 1;
                    ((AsyncCommand)OpenFilterPage).IsEnabled = unifiedView.Columns.Count == 1 && unifiedView.Rows.Count == 1;
                    ((AsyncCommand)SwapAxises).IsEnabled = unifiedView.Columns.Count > 0 && unifiedView.Rows.Count > 0;
                }
                else
                {
                    ((AsyncCommand)OpenEditAdHocPage).IsEnabled = false;
                    ((AsyncCommand)OpenFilterPage).IsEnabled = false;
                    ((AsyncCommand)SwapAxises).IsEnabled = false;
                }
            });
        }

        /// <summary>
        /// Pushes freshly executed data to the grid, chart and map models and reports failures to
        /// the user.
        /// </summary>
        private void DataChanged(object sender, ContentState<ViewData>.Update update)
        {
            this.Info($"[ADHOC]: Data changed {update.New.State}");

            // A failure without an exception shows nothing; an HttpRequestException gets a
            // localized network message instead of its own text.
            if (update.New.State == State.Failed && update.New.Exception != null)
            {
                var message = update.New.Exception.Message;

                if (update.New.Exception is HttpRequestException networkException)
                {
                    message = AppResources.Adhoc_DataChanged_NetworkError;
                }

                UserDialogs.Instance.AlertAsync(message, AppResources.Adhoc_DataChanged_Error);
            }

            // Content is checked separately from the state, so a failed update that still carries
            // data is shown as well.
            if (update.New.Content != null)
            {
                GridViewModel?.UpdateData(update.New.Content);
                ChartViewModel.ViewData = update.New.Content;
                MapViewModel.ViewData = update.New.Content;

                /// The old content state from the previous view data has to be removed from references, because
                /// the references are re-written from the following statement. In case that the old references are 
                /// not removed, the subsequent filter changes on the same reference row will be not executed.
                DimensionSet.UpdateColRowAreaCellReferences(View, update.New.Content);
            }
        }

        /// <summary>
        /// When an edit moves a stored view to another database or cube, the old entry is deleted
        /// under its old location. Example: a view on cube A edited to cube B deletes the entry in
        /// A and then marks the stored view as B.
        /// </summary>
        private async Task ValidateDatabaseAndCubeOfStoredView(UnifiedView unifiedView)
        {
            try
            {
                if (!StoredView.Database.Equals(unifiedView.Database) || !StoredView.Cube.Equals(unifiedView.Cube))
                {
                    var request = new DeleteStoredView(StoredView.ItemId, StoredView.Database, StoredView.Cube, Server.User.RootId);

                    await Server.FetchRequest(request, true);
                }
            }
            catch (Exception e)
            {
                // A failed deletion only logs a warning, so the edit still proceeds.
                this.Warn("Failed deletion of StoredView: " + e.Message);
            }
            finally
            {
                // Runs even when the delete fails, so the following Save always writes the stored
                // view under the edited database and cube.
                StoredView.Database = unifiedView.Database;
                StoredView.Cube = unifiedView.Cube;
            }
        }

        /// <summary>
        /// Saves when the app goes to sleep; the task is not awaited, so errors surface only
        /// through Save's own logging and alert.
        /// </summary>
        private void OnSleep(object sender, EventArgs args)
        {
            this.Info("[ADHOC]: Sleep...");

            Save();
        }

        #endregion
    }
}
