/*
 * Shows a remote report in a web view and keeps the view sized to fit it. Loading first waits for
 * login, hands the session cookies and tokens to the web view and builds the report URL. After
 * that, a self-rescheduling status poll maps the page title to a State. Off Android, the poll
 * measures the report width through page scripts and rescales the view through viewport and iframe
 * attributes. A session-expired title triggers logout, login and a reload. The class also fills a
 * picker with the page's active reports, jumps to a chosen one by sending its node path to the
 * page script, and forces or restores device orientation from the report's tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using VelreBex.Model.Item;
using VelreBex.Model.Report;
using VelreBex.Request.Report;
using VelreBex.Server;
using VelreBex.Server.Session;
using ValsaNix.Models.Settings;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Splat;
using Xamarin.Forms;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Report;
using ValsaNix.Views.Report;
using VelreBex;
using ValsaNix.Views.Report.Orientation;
using DeviceOrientations = ValsaNix.Views.Report.Orientation.DeviceOrientations;
using Xamarin.Essentials;

namespace ValsaNix.ViewModels.Reports
{
    public class ReportWebViewModel : INavigationModel, INotifyPropertyChanged, IEnableLogger,ISplitNavigationModel
    {
        /// <summary>
        /// Default tolerance for NearlyEqual: values closer than 0.5 count as equal, so a width of
        /// 0.4 is treated as zero.
        /// </summary>
        private const double NearlyEqual_Epsilon = 0.5;
        private double screenWidth, screenheight;

        private readonly IRemoteServer remoteServer;
        private readonly VelreBex.Model.Item.Report reportItem;

        /// <summary>
        /// Backing field for State. The State setter also updates the activity indicator, while
        /// CheckStatus reads this field directly.
        /// </summary>
        private State state;
        /// <summary>
        /// Becomes true once the measured iframe size matched the expected scaled size, or once
        /// checking is given up. While it is false, a pass whose previous state was Resizing
        /// measures again.
        /// </summary>
        private bool validatedSize;
        /// <summary>
        /// Becomes true when a resize round has finished. Once it is true, ShowActivityIndicator
        /// keeps the spinner hidden. OrientationChanged clears it so the spinner can return.
        /// </summary>
        private bool webViewResized;
        /// <summary>
        /// Identifies the live polling chain. ScheduleCheck cancels it and replaces it, and each
        /// pass compares the source it captured with this field before it rescales or reschedules.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Content width last reported by the page script. It is 0 until known, and while it is 0,
        /// ScaleValue returns 1.
        /// </summary>
        private double reportWidth;
        private bool isActivityIndicatorVisible = true;
        public NavigationType NavigationType { get; } = NavigationType.Stack;
        public SplitNavigationType SplitNavigationType { get; } = SplitNavigationType.ReplaceOnDetail;

        private IList<ActiveReportNode> activeReportNodesCache = new List<ActiveReportNode>();
        /// <summary>
        /// Counts the size-read retries in UpdateReportSize, capped at 5. It is reset only when a
        /// Loading-to-Displaying pass starts a resize.
        /// </summary>
        private int reportSizeRetryCount = 0;

        /// <summary>
        /// Orientation the device had before ChangeOrientation forced another one. It stays
        /// Undefined until then, and ChangeToInitialOrientation restores it.
        /// </summary>
        private DeviceOrientations initialOrientation = DeviceOrientations.Undefined;
        /// <summary>
        /// Set while a session-expired pass is logging out and back in. Other SessionExpired passes
        /// return early while it is set.
        /// </summary>
        private bool reportReLoadingFlag = false;

        /// <summary>
        /// Only stores its inputs and builds the commands. Loading starts later, when the assigned
        /// ReportWebView reports that its configuration is finished.
        /// </summary>
        public ReportWebViewModel(IRemoteServer remoteServer, VelreBex.Model.Item.Report report)
        {
            this.remoteServer = remoteServer;
            this.reportItem = report;

           

            InitializeCommandsAndFunctions();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by OnPageAppearing and OnPageDissapearing. While it is false, ScheduleCheck starts
        /// no pass, ReScaleWebView off Android does nothing, and UpdateReportSize stops retrying.
        /// </summary>
        public bool PageIsDisplaying {
            get => pageIsDisplaying;
            set {
                if (pageIsDisplaying == value) return;

                pageIsDisplaying = value;
                OnPropertyChanged();
            }
        }

        private bool pageIsDisplaying;

        /// <summary>
        /// True only while NavigateToReportDocumentPage awaits the document page, so
        /// OnPageDissapearing leaves polling and orientation alone during that visit.
        /// </summary>
        public bool IsPresentingReportDocumentPage {
            get => isPresentingReportDocumentPage;
            private set {
                if (isPresentingReportDocumentPage == value) return;

                isPresentingReportDocumentPage = value;
                OnPropertyChanged();
            }
        }

        private bool isPresentingReportDocumentPage;

        public ICommand DisplayReportSelector

        {
            get => displayReportSelector;

            private set {
                if (Equals(displayReportSelector, value)) return;

                displayReportSelector = value;
                OnPropertyChanged();
            }
        }

        private ICommand displayReportSelector;

        public ICommand RefreshWebPage {
            get => refreshWebPage;

            private set {
                if (Equals(refreshWebPage, value)) return;

                refreshWebPage = value;
                OnPropertyChanged();
            }
        }

        private ICommand refreshWebPage;

        public bool IsActivityIndicatorVisible
        {
            get { return isActivityIndicatorVisible; }
            set
            {
                if (isActivityIndicatorVisible != value)
                {
                    isActivityIndicatorVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public double ScreenWidth
        {
            get { return screenWidth; }
            set
            {
                if (screenWidth == value) return;

                screenWidth = value;
                OnPropertyChanged();
            }
        }

        public double ScreenHeight
        {
            get { return screenheight; }
            set
            {
                if (screenheight == value) return;

                screenheight = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The CookieWebView change is raised too, because that private property returns this one.
        /// The configuration callback is then attached to the new view.
        /// </summary>
        public ReportWebView ReportWebView {
            get => reportWebView;
            set {
                if (Equals(reportWebView, value)) return;

                reportWebView = value;
                OnPropertyChanged("CookieWebView");
                OnReportWebViewChanged();
                OnPropertyChanged();
            }
        }

        private ReportWebView reportWebView;

        /// <summary>
        /// Supplied by the view as a function, so every size calculation reads the current height
        /// at the moment it runs.
        /// </summary>
        public Func<double> ContentPageHeight {
            get => contentPageHeight;
            set {
                if (Equals(contentPageHeight, value)) return;

                contentPageHeight = value;
                OnPropertyChanged();
            }
        }

        private Func<double> contentPageHeight;

        /// <summary>
        /// ScaleValue calls this function, so a new function also raises a change for ScaleValue.
        /// </summary>
        public Func<double> ContentPageWidth {
            get => contentPageWidth;
            set {
                if (Equals(contentPageWidth, value)) return;

                contentPageWidth = value;
                OnPropertyChanged("ScaleValue");
                OnPropertyChanged();
            }
        }

        private Func<double> contentPageWidth;

        public Picker ReportSelectorPicker
        {
            get => reportSelector;
            set
            {
                if (Equals(reportSelector, value)) return;

                reportSelector = value;
                OnPropertyChanged();
            }
        }

        private Picker reportSelector;

        public string ReportSelectorPickerTitle {
            get => reportSelectorTitle;
            private set {
                if (string.Equals(reportSelectorTitle, value,StringComparison.Ordinal)) return;

                reportSelectorTitle = value;
                OnPropertyChanged();
            }
        }

        private string reportSelectorTitle = VelreBex.Resx.AppResources.ReportSelector_Picker_Title;

        public IList<ActiveReportNode> ActiveReportList {
            get => activeReportList;
            private set {
                if (Equals(activeReportList, value)) return;

                activeReportList = value;
                OnPropertyChanged();
            }
        }

        private IList<ActiveReportNode> activeReportList;

        public bool IsActiveReportListVisible {
            get => isActiveReportListVisible;
            private set {
                if (isActiveReportListVisible == value) return;

                isActiveReportListVisible = value;
                OnPropertyChanged();
            }
        }

        private bool isActiveReportListVisible = false;

        /// <summary>
        /// Assigned in InitializeCommandsAndFunctions and presumably called by the view with a
        /// document's address and file name.
        /// </summary>
        public Func<Uri, string, Task> NavigateToReportDocumentPage {
            get => navigateToReportDocumentPage;
            private set {
                if (Equals(navigateToReportDocumentPage, value)) return;

                navigateToReportDocumentPage = value;
                OnPropertyChanged();
            }
        }

        private Func<Uri, string, Task> navigateToReportDocumentPage;

        public int ReportSelectorViewHeight
        {
            get => reportSelectorViewHeight;

            private set
            {
                if (reportSelectorViewHeight == value) return;


                reportSelectorViewHeight = value;
                OnPropertyChanged();
            }
        }

        private int reportSelectorViewHeight = 300;

        public int ReportSelectorViewWidth
        {
            get => reportSelectorWidth;

            private set
            {
                if (reportSelectorWidth == value) return;

                reportSelectorWidth = value;
                OnPropertyChanged();
            }
        }

        private int reportSelectorWidth = 300;

        /// <summary>
        /// After a change, the indicator is shown or hidden according to whether the new state
        /// hides the web view.
        /// </summary>
        public State State {
            get { return state; }
            private set {
                if (state == value) return;

                state = value;
                OnPropertyChanged();
                ShowActivityIndicator(state.ShouldHideWebView());
            }
        }

        private ReportWebView CookieWebView {
            get { return ReportWebView; }
        }

        /// <summary>
        /// Factor by which the report layout is enlarged relative to the page width. For example,
        /// reportWidth 3000 on a 1000-wide page gives a ratio of 3, which the constant factor caps
        /// at 2. A report 800 wide on a 1000-wide page gives 1.
        /// </summary>
        private double ScaleValue {
            get {
                var windowWidth = ContentPageWidth();

                if (NearlyEqual(reportWidth, 0)) {
                    return 1;
                } else {
                    var maxWidth = reportWidth;
                    var computedScale = maxWidth < windowWidth ? 1 : maxWidth / windowWidth;
                    var scale = Math.Min(GetMinimumConstantScaleFactor(maxWidth), computedScale);
                    return scale;
                }
            }
        }

        /// <summary>
        /// The comparison is strict, so NearlyEqual(10, 10.5) is false with the default tolerance.
        /// </summary>
        public static bool NearlyEqual(double firstValue, double secondValue, double epsilon = NearlyEqual_Epsilon)
        {
            double diff = Math.Abs(firstValue - secondValue);
            if (diff < epsilon)
            {
                return true;
            }
            return false;
        }

        #region Report selector

        /// <summary>
        /// The argument says whether the current state hides the web view. The spinner shows only
        /// off Android and only before a resize round has finished.
        /// </summary>
        public void ShowActivityIndicator(bool state)
        {
            if (state && !webViewResized && Device.RuntimePlatform != "Android")
            {
                IsActivityIndicatorVisible = true;
            } else
            {
                IsActivityIndicatorVisible = false;
            }
        }

        /// <summary>
        /// Forwards the script to the web view's delegate. A null or empty result, and any
        /// exception, become an empty string, including the case of a missing view or delegate,
        /// because awaiting a null task throws. Callers must treat an empty string as a failed
        /// read.
        /// </summary>
        public async Task<string> EvaluateScriptAsync(string js, JSReqstType type)
        {
            try
            {
                string rslt = await this?.CookieWebView?.EvaluateScriptAsync?.Invoke(js,type);
                if (!String.IsNullOrEmpty(rslt))
                {
                    return rslt;
                }
                return String.Empty;
            }
            catch (Exception )
            {
               
                return String.Empty;
            }
        }
        #endregion//Report selector

        #region orientation

        /// <summary>
        /// Restores the orientation saved by ChangeOrientation, then passes Undefined to the
        /// handler, then releases the plugin's orientation lock.
        /// </summary>
        public void ChangeToInitialOrientation()
        {
            DependencyService.Get<IDeviceOrientationHandler>().ChangeOrientation(initialOrientation);

            DependencyService.Get<IDeviceOrientationHandler>().ChangeOrientation(DeviceOrientations.Undefined);

            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.UnlockOrientation();

        }

        /// <summary>
        /// Clearing this flag lets the activity indicator show again until the next resize round
        /// finishes.
        /// </summary>
        public void OrientationChanged()
        {
            webViewResized = false;
        }

        #endregion //orientation

        /// <summary>
        /// Called from the web view's configuration callback and not awaited there.
        /// </summary>
        public async Task StartLoadingReport()
        {
                await InitializeCookieWebView();
        }

        public void ReloadReport()
        {
                CookieWebView.ReloadWebPage?.Invoke();
        }

        /// <summary>
        /// Acts only when the account setting asks for a predefined orientation and the report has
        /// tags. A single "portrait" or "landscape" tag forces that orientation unless the device
        /// already has it or its reverse. With both tags or neither, nothing changes.
        /// </summary>
        public void ChangeOrientation()
        {

            if (!Locator.Current.GetService<IAccountSettingManager>().CurrentAccountSetting.LoadWithPredifnedOrientation)
            {
                return;
            }


            VelreBex.Model.Item.Report item = reportItem;

            if (item.Tags == null)
            {
                return;
            }

            var itemIsPortrait = item.Tags.Contains("portrait");
            var itemIsLandscape = item.Tags.Contains("landscape");

            // The orientation is read and changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                DeviceOrientations deviceOrientation = DependencyService.Get<IDeviceOrientationHandler>().GetOrientation();


                // only neaded if the portrait not landscape or portrait Landscape is set
                if (itemIsPortrait != itemIsLandscape)
                {
                    if (itemIsPortrait &&
                        (deviceOrientation != DeviceOrientations.Portrait 
                        && deviceOrientation != DeviceOrientations.ReversePortrait))
                    {
                        // if the current device is not in portrait mode,
                        // we change it to portrait and remember to go back to it at the end
                        initialOrientation = deviceOrientation;
                        DependencyService.Get<IDeviceOrientationHandler>().ChangeOrientation(DeviceOrientations.Portrait);

                    }
                    else if (itemIsLandscape && (deviceOrientation != DeviceOrientations.Landscape
                                                 && deviceOrientation != DeviceOrientations.ReverseLandscape))
                    {
                        // if the current device is not in landscape mode,
                        // we change it to landscape and remember to go back to it at the end
                        initialOrientation = deviceOrientation;
                        DependencyService.Get<IDeviceOrientationHandler>().ChangeOrientation(DeviceOrientations.Landscape);
                    }
                    // Locks whatever orientation the plugin reports at this moment, even when no
                    // change was needed.
                    Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.CrossDeviceOrientation.Current.CurrentOrientation);
                }


            });
        }

        /// <summary>
        /// Hides the list, resolves the chosen node on the server, and sets the server's group and
        /// hierarchy from that node before it asks for the node path. The path is then run in the
        /// first frame. Every failure is swallowed, and the list stays hidden.
        /// </summary>
        public async Task SelectActiveReport(ActiveReportNode activeReportNode)
        {
            IsActiveReportListVisible = false;
            try
            {
                RPCNodePathResponse reportNodePathResponse = null;
                await Task.Run(async () => {

                    
                    Node node;
                   
                    //if you want to navigate to a report which is an report container you can recieve the correct node by refenece 
                    // but you need to remap the dimension and hierarchy numbers!


                    if (activeReportNode.Group.StartsWith("r"))
                    {
                        node = await remoteServer.FetchRequest(new RPCReferenceNodeRequest(activeReportNode.Group + "-" + activeReportNode.Hierarchy + "-" + activeReportNode.Node));
                    }
                     else
                    {
                        // coordinats of keywords can be send, because those keywords aren't behind variables
                        node = new Node();
                        node.Group = activeReportNode.Group;
                        node.Hierarchy = activeReportNode.Hierarchy;
                        node.NodeId = activeReportNode.Node;
                    }
                    // Group and Hierarchy of node changes when Selector is used.
                    // RPCNodePathRequest stoped working because the group and hierarchy was not the same as it should be
                    await remoteServer.FetchRequest(new RPCSetGroupRequest(node));
                    await remoteServer.FetchRequest(new RPCSetHierarchyRequest(node));

                    reportNodePathResponse = await remoteServer.FetchRequest(new RPCNodePathRequest(node));
                });
                // A null path is turned into an exception so that control reaches the empty catch
                // without running a script.
                if (reportNodePathResponse == null)
                {
                    this.Log().Warn(" ???????????????  Atttention Attention Attention: RPCNodePathRequest is null");

                    throw new Exception("RPCNodePathRequest is null");
                }

                // Serializing the path as JSON turns it into a valid JavaScript literal inside the
                // call.
                string script = "window.frames[0].Zalvonix.wss.hl.execDyn(" + JsonConvert.SerializeObject(reportNodePathResponse.Path) + ", 'Test');";

                await this?.CookieWebView?.EvaluateScriptAsync?.Invoke(script, JSReqstType.DynamicLoad);

                Analytics.TrackEvent("Report - Selector Changed");

            }
            catch (Exception)
            {
            }
        }

       

        /// <summary>
        /// When a modal page covers a master-detail main page, nothing changes. Otherwise
        /// PageIsDisplaying becomes false, which makes the next ScheduleCheck end the polling
        /// chain, and the saved orientation is restored.
        /// </summary>
        public void OnPageDissapearing() // we got dissapearing and appering in a row.
            // in order to properly evaluate the "pageisdisplaying" we dont unload it when entering "show document" mode
            // and we dont reload it when we comeback
        {
            if (!IsPresentingReportDocumentPage) {

                
                if(Application.Current.MainPage is MasterDetailPage page && page.Navigation.ModalStack.Count > 0)
                {
                    this.Log().Info("Modal page is opened top of the ReportWebViewPage");
                    return;
                }
                PageIsDisplaying = false;

                ChangeToInitialOrientation();
            }
        }

        /// <summary>
        /// Orientation is reapplied here only on Android.
        /// </summary>
        public void OnPageAppearing() // we got dissapearing and appering in a row.
            // but  in order to properly evaluate the "pageisdisplaying" we dont unload it when entering "show document" mode
            // and we dont reload it when we comeback
        {
            PageIsDisplaying = true;
            if(Device.RuntimePlatform == "Android")
            {
                ChangeOrientation();
            }
        }

        /// <summary>
        /// Android only schedules another check. Elsewhere the frame is made ScaleValue times the
        /// page size and the viewport zoom is set to 1/ScaleValue, so the enlarged layout is shown
        /// at page size. For example, a 1000x700 page with scale 2 gives a 2000x1400 frame at
        /// initial scale 0.5. These scripts run only on iOS and only when State.ShouldResize allows
        /// it.
        /// </summary>
        protected async Task ReScaleWebView()
        {
            try
            {
                if (Device.RuntimePlatform == "Android")
                {
                    ScheduleCheck();
                }
                else {
                    if (!PageIsDisplaying) return;
                    //The evant that the Height or width is 0 i think the page is not displaying correct. Wee wait
                    if (NearlyEqual(ScaleValue, 0)) return;

                    int newWidth = Convert.ToInt32(ContentPageWidth() * ScaleValue);

                    int newHeight = Convert.ToInt32(ContentPageHeight() * ScaleValue);

                    double webZoomScale = 1 / ScaleValue;
                    var webZoomScaleString = webZoomScale.ToString(new CultureInfo(string.Empty));
                    if (Device.RuntimePlatform == "iOS" && State.ShouldResize())
                    {
                        // Switching to Resizing makes the next StartCheck pass take the branch
                        // that verifies the frame size.
                        State = State.Resizing;

                        EvaluateScriptAsync("viewport = document.querySelector(\"meta[name = viewport]\");"+
                            $" viewport.setAttribute('content', 'initial-scale={webZoomScaleString}, maximum-scale=3.0, minimum-scale={0.1}, user-scalable=no, minimum-ui');", JSReqstType.None);
                        // The viewport script gets half a second before the element sizes are set.
                        // The scripts are issued without awaiting their results.
                        await Task.Delay(500);//webview address is scalable
                        EvaluateScriptAsync($"window.document.getElementById(\"ext-viewport\").setAttribute(\"style\", \"width: {newWidth}px !important; height: {newHeight}px !important;\")", JSReqstType.None);
                        EvaluateScriptAsync($"window.document.getElementById(\"WSSIFrame\").setAttribute(\"width\", \"{newWidth}\")", JSReqstType.None);
                        EvaluateScriptAsync($"window.document.getElementById(\"WSSIFrame\").setAttribute(\"height\", \"{newHeight}\")", JSReqstType.None);
                        EvaluateScriptAsync($"window.document.getElementById(\"ext-element-2\").setAttribute(\"style\", \"width: {newWidth}px !important; height: {newHeight}px !important;\")", JSReqstType.None);
                        EvaluateScriptAsync("document.body.style.backgroundColor = \"white\"", JSReqstType.None);

                        // A verification pass is scheduled only when the current chain has not
                        // been cancelled.
                        if (!cancellationTokenSource.IsCancellationRequested)
                        {
                            ScheduleCheck();
                        }
                        // Cleared so that the scheduled pass measures the frame again.
                        validatedSize = false;
                    }
                }
              }
            catch (Exception e)
            {
                this.Log().Warn(e.Message);
            }
          }

        #region private functions

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Login must finish first, and a failed login ends the method silently without loading
        /// anything. Cookies and tokens are set before the StartCheck hook and the load, so the
        /// page request carries the session.
        /// </summary>
        async Task InitializeCookieWebView()
        {
            try {
                await AwaitLogin();
            } catch (Exception) {
                return;
            }

            SetCookiesAndTokens();

            // Lets the web view trigger a poll right away, without the usual one-second delay.
            CookieWebView.StartCheck = () => { ScheduleCheck(true); };

            await LoadReport();
        }

        /// <summary>
        /// A null view is ignored. The callback starts loading without awaiting it.
        /// </summary>
        void OnReportWebViewChanged()
        {
            if (ReportWebView == null) return;
            ReportWebView.WebViewConfigurationFinished = () => {

                StartLoadingReport().ConfigureAwait(false);
            };
        }

        /// <summary>
        /// Sets the URL and then checks the page once. On iOS with an empty or unknown title
        /// (None), it tries the dynamic path when loadDynamically allows it. Every other case asks
        /// the web view to load the URL. LoadDynamically's fallback passes false so the dynamic
        /// path is not tried again.
        /// </summary>
        async Task LoadReport( bool loadDynamically = true )
        {
            State = State.Loading;
            CookieWebView.ReportURL = GetReportUrl(reportItem.Url);

            await CheckStatus(async (currentState) => {
                switch (currentState) {
                    case State.None:
                        //iOS crash ios dynamic loading very fist start
                        if(loadDynamically && Device.RuntimePlatform == "iOS")
                        {
                            await LoadDynamically();

                            return;
                        }


                    break;
                }

                State = State.Loading;
                CookieWebView?.LoadReport?.Invoke();
            });
        }

        /// <summary>
        /// Appends device parameters chosen by idiom and platform. Other idioms keep the URL
        /// unchanged. A null or blank URL gives null.
        /// </summary>
        string GetReportUrl(Uri url)
        {
            if (url != null && !string.IsNullOrWhiteSpace(url.ToString())) {

                var urlString = url.ToString();
                if (Device.RuntimePlatform == "iOS")
                {
                    switch (Device.Idiom)
                    {
                        case TargetIdiom.Phone:
                            urlString = urlString+ "&var/jdx_device_phone=true&var/jdx_device_agent=Apple-iPhone";
                            break;
                        case TargetIdiom.Tablet:
                            urlString = urlString+"&var/jdx_device_phone=false&var/jdx_device_agent=Apple-iPad";
                            break;
                       }
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    switch (Device.Idiom)
                    {
                        case TargetIdiom.Phone:
                            urlString = urlString+ "&var/jdx_device_phone=true&var/jdx_device_agent=Apple-iPhone";
                            break;
                        case TargetIdiom.Tablet:
                            urlString = urlString+"&var/jdx_device_phone=false&var/jdx_device_agent=Apple-iPad";
                            break;
                    }
                }

                return urlString;
            }

            return null;
        }

        /// <summary>
        /// Resolves the report item on the server, sets group and hierarchy, runs the node path in
        /// the first frame, and then schedules a delayed check. On any failure it falls back to
        /// LoadReport(false), which loads the URL normally.
        /// </summary>
        async Task LoadDynamically()
        {
            try {
                RPCNodePathResponse reportNodePathResponse = null;
                await Task.Run(async () => {

                    Node node = await remoteServer.FetchRequest(new RPCReferenceNodeRequest(reportItem.ItemId));
                    await remoteServer.FetchRequest(new RPCSetGroupRequest(node));
                    await remoteServer.FetchRequest(new RPCSetHierarchyRequest(node));
                    reportNodePathResponse = await remoteServer.FetchRequest(new RPCNodePathRequest(node));
                });
                if (reportNodePathResponse == null)
                {
                    this.Log().Warn(" ???????????????  Atttention Attention Attention: RPCNodePathRequest is null");

                    throw new Exception("RPCNodePathRequest is null");
                }

                string script = "window.frames[0].Zalvonix.wss.hl.execDyn(" + JsonConvert.SerializeObject(reportNodePathResponse.Path) + ", 'Test');";

                await this?.CookieWebView?.EvaluateScriptAsync?.Invoke(script, JSReqstType.DynamicLoad);

                ScheduleCheck();

            } catch ( Exception) {
                LoadReport(false);
            }
        }

        async Task AwaitLogin()
        {
            await remoteServer.AwaitLogin();
        }

        /// <summary>
        /// Also called after a relogin, so a reloaded page uses the new session. A null instance
        /// token becomes an empty string.
        /// </summary>
        void SetCookiesAndTokens()
        {
            CookieWebView.Cookies = remoteServer.SessionHandler.CookieContainer;
            CookieWebView.Token = (remoteServer.SessionHandler.Session as IOnlineSession).InstanceToken ?? string.Empty;
            CookieWebView.JdxToken = (remoteServer.SessionHandler.Session as IOnlineSession)?.Token;
        }

        /// <summary>
        /// Widths below 2000 give 5. Otherwise the calibration is the larger of 1 and
        /// (width-2000)*45/18500, and the result is width/300 divided by the calibration, capped at
        /// 2. For example, 20500 gives a calibration of 45 and about 1.52, while 2000 gives 6.67,
        /// capped to 2.
        /// </summary>
        double GetMinimumConstantScaleFactor(double report_width)
        {
            if (report_width < 2000)
            {
                return  5;
            }

            double delta_width = report_width - 2000;
            double calibration = (delta_width * 45 / 18500) < 1 ? 1 : (delta_width * 45 / 18500);
            
            double calibrated_scale = ((report_width * 1) / 300) * (1 / calibration);
            

            double result = calibrated_scale > 2 ? 2 : calibrated_scale;

            return result;
        }

        /// <summary>
        /// Maps the page title to a state. Only while Loading and on the main report title does it
        /// ask the script whether loading is in progress. An answer of "0" means Displaying, and
        /// any other answer, including an empty failed read, keeps Loading. Login, logout and
        /// sign-in titles give SessionExpired, a 404 title gives Failed, and every other title
        /// gives None.
        /// </summary>
        async Task CheckStatus(Action<State> completion)
        {
            var title = CookieWebView.PageTitle;

            switch (title) {
                case "Zalvonix Web":
                    if (state == State.Loading) {
                        var loadingState = await EvaluateScriptAsync("window.frames[0].Zalvonix.wss.book.isLoadInProgress()", JSReqstType.LoadingState);

                        if (loadingState == "0") {
                            completion(State.Displaying);
                        } else {
                            completion(State.Loading);
                        }
                    } else {
                        completion(State.Displaying);
                    }
                    break;
                case "Zalvonix Web - Login":
                case "Zalvonix Web - Logout":
                case "Sign in to your account":
                    completion(State.SessionExpired);
                    break;
                case "404 Not Found":
                    completion(State.Failed);
                    break;
                case "":
                    completion(State.None);
                    break;
                default:
                    completion(State.None);
                    break;
            }
        }

        /// <summary>
        /// One polling pass. It stores the new state first and then branches on the previous state.
        /// A Resizing pass re-measures until the size is validated, and a Loading-to-Displaying
        /// pass starts a resize. It then reacts to the new state and finally reschedules only if
        /// its captured source is still current and not cancelled.
        /// </summary>
        void StartCheck(CancellationTokenSource localCancellationTokenSource)
        {
            CheckStatus(async (newState) => {
                var oldState = State;
                State = newState;

                switch (oldState) {
                    case State.Resizing:
                        // The state set just above is put back to Resizing so that the indicator
                        // and the next pass stay in resize mode.
                        if (!validatedSize) {
                            State = State.Resizing;
                            var checkedFrameSize = await CheckIFrameSize();
                            // This read is made without retries. A width change of 0.5 or more
                            // rescales the view. An unchanged width or a failed read marks the
                            // size validated.
                            var updateReportSiz = await UpdateReportSize((width) => {
                                if (width.HasValue && !NearlyEqual(width.GetValueOrDefault(), reportWidth)) {
                                    reportWidth = width.GetValueOrDefault();
                                    if(localCancellationTokenSource.Equals(cancellationTokenSource))
                                    {
                                        ReScaleWebView();
                                    }
                                } else {
                                    validatedSize = true;
                                }

                                // this seems to be a lonely job but it is not, because the scale value etc are
                                // evaluated dynamically, in order to not to run into a loop we should call it
                                // a little bit delayed.
                                if (localCancellationTokenSource.Equals(cancellationTokenSource) && !localCancellationTokenSource.IsCancellationRequested)
                                {
                                    ScheduleCheck();
                                }
                            }, false);

                            // When the frame matched but the size read failed, the completion has
                            // already run with null, marking the size validated and scheduling the
                            // next pass.
                            if (checkedFrameSize && updateReportSiz) {
                                validatedSize = checkedFrameSize;
                                webViewResized = true;
                                if (localCancellationTokenSource.Equals(cancellationTokenSource) && !localCancellationTokenSource.IsCancellationRequested)
                                {
                                    ScheduleCheck();
                                }
                            } else  if (!checkedFrameSize) {
                                validatedSize = true;
                                if (localCancellationTokenSource.Equals(cancellationTokenSource) && !localCancellationTokenSource.IsCancellationRequested) {
                                    ScheduleCheck();
                                }
                            }

                            return;
                        }
                        break;
                    case State.Loading:
                        // Assumption: Loading ended means report is fully loaded.
                        // This means that we'll try to resize the report and perform
                        // checks afterwards.
                        // This is particularily useful for slow reports when we need to
                        // check if some anormalities exist.
                        if (oldState == State.Loading && newState == State.Displaying &&
                            Device.RuntimePlatform != "Android") {
                            reportSizeRetryCount = 0;
                            State = State.Resizing;
                            // This read may retry. A failed read keeps the previous width, and the
                            // rescale happens only if this pass's chain is still live.
                            var updateReportSiz = await UpdateReportSize((width) => {
                                reportWidth = width.HasValue ? width.GetValueOrDefault() : reportWidth;

                                if (localCancellationTokenSource.Equals(cancellationTokenSource) && !localCancellationTokenSource.IsCancellationRequested)
                                {
                                    ReScaleWebView();
                                }
                                webViewResized = true;
                            }, true);

                            // Don't schedule another GET in case the above call finished
                            // with errors or if it's still retrying to retrieve the 
                            // report size.
                            if (updateReportSiz) {
                                return;
                            }
                        } else {
                            // Do nothing.
                        }
                        break;
                }

                switch (newState) {
                    case State.Displaying:
                        PerformDisplayingChecks();
                        break;
                    case State.SessionExpired:
                        // Returns without rescheduling, so the pass that holds the flag continues
                        // the chain.
                        if (reportReLoadingFlag) return;
                        try
                        {
                            webViewResized = false;
                            State = State.Loading;
                            // Set before the logout so that passes arriving meanwhile return
                            // early. It is cleared once the login attempt ends, whether it
                            // succeeds or fails, so a later SessionExpired pass can try again.
                            reportReLoadingFlag = true;
                            await remoteServer.Logout();

                        }
                        catch (Exception e)
                        {
                            this.Log().Warn("Logout failed in reportViewModel ! : " + e?.ToString());
                        }
                        finally
                        {
                            try {
                            // Login comes before the cookie and token refresh, so the reload uses
                            // the new session.
                            await remoteServer.Login();
                            SetCookiesAndTokens();
                            CookieWebView.ReloadWebPage?.Invoke();
                            reportReLoadingFlag = false;
                             } catch (Exception e) {
                              this.Log().Warn("Login failed reportViewModel ! : " + e?.ToString());
                              reportReLoadingFlag = false;
                             }
                        }
                        break;
                }

                // Stale passes stop here, because only the chain whose source is still stored
                // continues.
                if (localCancellationTokenSource.Equals(cancellationTokenSource) && !localCancellationTokenSource.IsCancellationRequested)
                {
                    ScheduleCheck();
                }
            });
        }

        /// <summary>
        /// Cancels the current source before checking PageIsDisplaying, so a hidden page ends the
        /// chain. The default delay is one second, and immediate calls skip it. Most callers do not
        /// await this method.
        /// </summary>
        async Task ScheduleCheck (bool immidiate = false)
        {
            if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested) {
                cancellationTokenSource.Cancel();
            }

            if (!PageIsDisplaying) return;
            if (!immidiate) {
                await Task.Delay(1000);
            }

            cancellationTokenSource = new CancellationTokenSource();

            StartCheck(cancellationTokenSource);
        }

        /// <summary>
        /// If true, the Def already exists at the top of the stack, in this case
        /// the function should assume the navigation was a pop back from the
        /// report selection page, otherwise, a new report should be loaded as
        /// the top of the stack means the user selected another report.
        /// </summary>
        /// <returns><c>true</c>, if type is already top of the stack, <c>false</c> otherwise.</returns>
        bool PageTypeIsAlreadyAtTopOfStack(ContentPage parentPage)
        {
            // An empty navigation stack gives index -1, and reading it throws.
            var stack = parentPage.Navigation.NavigationStack;
            var page = stack[stack.Count - 1];
            bool isType = page is ReportWebViewPage;

            return isType;
        }

        /// <summary>
        /// Android reports success without reading the page. Elsewhere the frame width, and then
        /// the frame height, must be within 2 px of the page size times ScaleValue. For example,
        /// with a 1000-wide page at scale 2, 2001.5 passes and 2003 fails. A mismatch rescales and
        /// returns false, and so does an unparsable or empty script result.
        /// </summary>
        async Task<bool> CheckIFrameSize()
        {
            // On Android we don't need to do anything.
            // WebView gives us the page width at the correct ratio.
            if (Device.RuntimePlatform == "Android") {
                return true;
            }

            // On iOS the width is read from the iframe attribute, and on other platforms it comes
            // from the page script's sheet size.
            var widthRequestJS = Device.RuntimePlatform == "iOS" ? "window.document.getElementById(\"WSSIFrame\").getAttribute(\"width\")" : "window.frames[0].Zalvonix.wss.app.activeSheet.getSize()";
            var widthText = await EvaluateScriptAsync(widthRequestJS, JSReqstType.Width);

            try {
                var width = Double.Parse(widthText, CultureInfo.InvariantCulture);

                if (!NearlyEqual(width, ContentPageWidth() * ScaleValue, 2)) {
                    ReScaleWebView();
                    return false;
                }

                var heightRequestJS = "window.document.getElementById(\"WSSIFrame\").getAttribute(\"height\")";
                var heightText = await EvaluateScriptAsync(heightRequestJS, JSReqstType.Width);

                var height = Double.Parse(heightText, CultureInfo.InvariantCulture);

                if (!NearlyEqual(height, ContentPageHeight() * ScaleValue, 2)) {
                    ReScaleWebView();
                    return false;
                }

                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Runs on every Displaying pass off Android. It rescales when the reported width moved by
        /// 0.5 or more, then checks the frame when the width is still exactly 0 or the read
        /// succeeded.
        /// </summary>
        async Task PerformDisplayingChecks()
        {
            // Make sure we're not on Android, otherwise we'll run into endless loops.
            if (Device.RuntimePlatform == "Android")
            {
                return;
            }
            // Reasons to perform size validation:
            // - The report width hasn't been validated.
            // - The current scale value seems to be different than the one reported from JS.
            var updateReportSiz = await UpdateReportSize((width) => {
                if (width.HasValue && !NearlyEqual(reportWidth, width.GetValueOrDefault())) {
                    reportWidth = width.GetValueOrDefault();
                    ReScaleWebView();
                }
            });

            // The single bar evaluates both sides, which makes no difference here because neither
            // side has an effect.
            if (reportWidth.Equals(0) | updateReportSiz) {
                CheckIFrameSize();
            }
        }

        /// <summary>
        /// The script returns comma-separated sizes, and only the first is used, so "1840,920"
        /// gives 1840. A failed read retries after one second, up to five times in all, while
        /// retries are allowed and the page is displaying. After that it marks the view resized and
        /// calls the completion with null. The outer call returns false whenever its first read
        /// failed, and retries report only through the completion.
        /// </summary>
        async Task<bool> UpdateReportSize(Action<double?> completion, bool shouldRetry = true)
        {
            // On Android we don't need to do anything.
            // WebView gives us the page width at the correct ratio.
            if (Device.RuntimePlatform == "Android")
            {
                webViewResized = true;
                completion(null);
                return true;
            }

            var sizeJSRequest = "window.frames[0].Zalvonix.wss.wnd.active.node.getContentSize()";
            var reportSizeResponse = await EvaluateScriptAsync(sizeJSRequest, JSReqstType.Size);

            try
            {
                var size = reportSizeResponse.Split(',');
                var width = Double.Parse(size[0], CultureInfo.InvariantCulture);

                completion(width);

                return true;
            }
            catch (Exception)
            {

                if (shouldRetry && reportSizeRetryCount < 5 && PageIsDisplaying)
                {
                    reportSizeRetryCount++;
                    await Task.Delay(1000);
                    var reportSizeRequest = await UpdateReportSize(completion, shouldRetry);
                }
                else
                {
                    webViewResized = true;
                    completion(null);
                }
            }

            return false;
        }


        private void InitializeCommandsAndFunctions()
        {
            // The flag stays true across the awaited navigation, so the page disappearing for the
            // document page does not stop polling.
            NavigateToReportDocumentPage = async (Uri uri, string fileName) =>
            {
                ReportDocumentViewModel reportDocumentViewModel = new ReportDocumentViewModel
                {
                    Cookies = remoteServer.SessionHandler.CookieContainer,
                    Url = uri,
                    FileName = fileName
                };
                IsPresentingReportDocumentPage = true;
              await Locator.Current.GetService<INavigationService>().NavigateTo(reportDocumentViewModel);
                IsPresentingReportDocumentPage = false;
            };

            // Asks the page script to refresh its data. Errors are ignored.
            RefreshWebPage = new Command(async () =>
            {
                try {
                    var refreshJS = "window.frames[0].Zalvonix.wss.action.refreshData();";
                    await EvaluateScriptAsync(refreshJS, JSReqstType.None);
                } catch (Exception) {
                }
            });

            DisplayReportSelector = new Command(async () =>
                {
                   
                try
                {
                    // Collects referrers from the page's active store, skipping names already
                    // collected. The array is sized to the item count, so unused slots are
                    // serialized as null, and those are filtered out below.
                    var activeReportsJS = "function myFunction() {var arr1 = new Array(Ext.getStore('Actives').data.items.length);let x = 0; Ext.getStore('Actives').data.items.forEach(function(element) {if (!(arr1.filter(e => e.name === element.raw.referrer.name).length > 0)) {    arr1[x] = element.raw.referrer; x++; } });var jsonObject = JSON.stringify(arr1);return jsonObject }myFunction();";

                    var resultString = await EvaluateScriptAsync(activeReportsJS, JSReqstType.ActiveReports);
                    // An empty script result deserializes to no list, and the filter then throws,
                    // which ends the command in the empty catch.
                    IList<ActiveReportNode> activeReportNodes = JsonConvert.DeserializeObject<IList<ActiveReportNode>>(resultString);

                    activeReportNodes = activeReportNodes.Where(reportNode =>
                       {
                           if (reportNode != null)
                           {
                               return true;
                           }

                           return false;
                       }).ToList();

                    activeReportNodesCache = activeReportNodes;

                    ActiveReportList = activeReportNodesCache;

                    // The list is shown only when at least one report remains.
                    if (ActiveReportList != null && ActiveReportList.Count > 0) {
                        IsActiveReportListVisible = true;
                    }

                    var pickerItemSource = ActiveReportList.ToList();
                    // The active window title is used to preselect the matching report in the
                    // picker.
                    var retrieveTopReportNameJS = "window.frames[0].Zalvonix.wss.wnd.active._title";
                    var topReportName = await EvaluateScriptAsync(retrieveTopReportNameJS, JSReqstType.TopReportName);
                    string reportName = topReportName;

                    ReportSelectorPicker.ItemsSource = pickerItemSource;
                    ReportSelectorPicker?.Focus();
                 


                    if (!string.IsNullOrWhiteSpace(reportName) && pickerItemSource != null) {
                        // Names must match exactly. When no report matches, the index is -1, which
                        // clears the selection if it differed.
                        var currentIndex = pickerItemSource.FindIndex(report => report.Name.Equals(reportName));
                        if (currentIndex == ReportSelectorPicker.SelectedIndex) {
                            //Setting SelectedIndex seems to trigger Selection Changed even if the
                            //value is the same, so we don't want that.
                        } else {
                            ReportSelectorPicker.SelectedIndex = currentIndex;
                        }
                    }

                    // Records how many active reports were offered.
                    Analytics.TrackEvent("Report - Selector", new Dictionary<string,string>{{"report count", ActiveReportList != null ? $"{ActiveReportList.Count}" : "null"} });
                }
                catch (Exception ) { }
                });

        }
        #endregion
    }
}
