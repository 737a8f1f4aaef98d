/*
 * UI tests that run the Android app on a Phone harness, open documents and reports from the
 * shell's item lists, and check what ends up in the web views, started activities, files on disk,
 * notifications and the job scheduler. Each test owns a Phone for its using block and reaches the
 * item lists through SignInToDemo. Open waits for an item id to be listed, navigates to it and
 * waits for the shown page to change, and OpenReport adds a wait for the report to display. Web
 * and FindWeb get the native Android web view out of the Forms page tree through its renderer. The
 * background-fetch test replaces static hooks and restores them in its finally block, so later
 * tests run with the defaults.
 */
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using NotificationManager = Android.App.NotificationManager;
using Android.App.Job;
using Android.Content;
using Splat;
using ValsaNix.Droid;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.Login;
using ValsaNix.ViewModels.Reports;
using ValsaNix.Views.Document;
using ValsaNix.Views.Navigation.Items;
using ValsaNix.Views.Report;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static ValsaNix.Views.Account.SecuritySetting;
using AWebView = Android.Webkit.WebView;

namespace Tests.Droid
{
    public class DocumentAndReportJobsTests
    {
        /// <summary>
        /// A PDF is downloaded into the app's download folder and shown in the bundled viewer, a text file is handed
        /// to another app, an HTML link document opens its address.
        /// </summary>
        [Fact]
        public void OpeningDocumentsDownloadsAndShowsThem()
        {
            using (var phone = new Phone())
            {
                var shell = SignInToDemo(phone);
                ((IShellController)Shell.Current).OnFlyoutItemSelected(Shell.Current.Items.First(item => item.AutomationId == "documentTab"));
                // Returns the opened folder's list model; the document tab is selected first so
                // the documents list is the one on screen.
                var folder = Open(phone, (ItemsViewModel)shell.DocumentsItemsViewModel, "g1-h1-n4");

                Open(phone, (ItemsViewModel)folder, "g1-h1-n5");
                // The expected download path is built from the VALSANIX_DATA environment variable,
                // and the file name is document- plus the item id plus its extension.
                var pdf = Path.Combine(System.Environment.GetEnvironmentVariable("VALSANIX_DATA"), "Downloads", "04030201-0605-0807-0901-020304050607", "document-g1-h1-n5.pdf");
                // Web returns null until the new page and its renderer exist, so the
                // null-conditional lets the wait keep polling instead of throwing.
                Assert.True(phone.Until(() => Web(phone.Shown)?.Title == "PDF.js viewer"));
                Assert.Equal("file:///android_asset/pdfjs/web/viewer.html?file=file://" + pdf, Web(phone.Shown).Url);
                // The viewer reads the file through file access alone, not with access to every origin.
                Assert.False(Web(phone.Shown).Settings.AllowUniversalAccessFromFileURLs);
                // AllItems flattens the server's item tree, so node n5 is found at any depth and
                // its bytes must match the file on disk exactly.
                Assert.Equal(phone.Server.Data.AllItems(phone.Server.Data.Items).First(item => item.Node == "n5").Content, File.ReadAllBytes(pdf));

                // Back returns to the folder list, so the next Open finds the folder page shown
                // and can wait for it to change.
                phone.Activity.OnBackPressed();
                Open(phone, (ItemsViewModel)folder, "g1-h1-n6");
                // A text file is not shown in the app: an activity is started for it with the
                // text/plain type, and LastOrDefault stays null until one is.
                Assert.True(phone.Until(() => Context.StartedActivities.LastOrDefault()?.Type == "text/plain"));
                Assert.EndsWith("/document-g1-h1-n6.txt", Context.StartedActivities.Last().Data.ToString());

                phone.Activity.OnBackPressed();
                Open(phone, (ItemsViewModel)folder, "g1-h1-n7");
                // A link document shows the page it points to, whose title is read once loaded.
                Assert.True(phone.Until(() => Web(phone.Shown)?.Title == "Company"));
                // Plain concatenation, so this holds only while the server URL string ends with a
                // slash.
                Assert.Equal(phone.Server.Url + "pages/g1-h1-n7.html", Web(phone.Shown).Url);
            }
        }

        /// <summary>
        /// A web report loads with the session's cookies, its page title leads to Displaying, and the report selector
        /// switches to another report opened in the session through the report RPC requests.
        /// </summary>
        [Fact]
        public void WebReportLoadsAndTheSelectorSwitchesReports()
        {
            using (var phone = new Phone())
            {
                var shell = SignInToDemo(phone);
                var reports = (ItemsViewModel)shell.ReportItemsViewModel;
                // Opens folder n1 from the reports list, then report n2 inside it.
                Open(phone, Open(phone, reports, "g1-h1-n1"), "g1-h1-n2");
                Assert.True(phone.Until(() => (phone.Shown?.BindingContext as ReportWebViewModel)?.State == State.Displaying));
                phone.Activity.OnBackPressed();
                // Two backs leave the report and then the folder, returning to the reports list.
                phone.Activity.OnBackPressed();

                // OpenReport waits for Displaying, so the page text is loaded before it is
                // checked.
                var report = OpenReport(phone, reports, "g1-h1-n9");
                Assert.Contains("Costs per cost center", Web(phone.Shown).Text);
                report.DisplayReportSelector.Execute(null);
                // The picker is filled after the command returns, so its count is polled.
                Assert.True(phone.Until(() => report.ReportSelectorPicker.Items.Count == 2));
                // The index comes from ActiveReportList, so this relies on the picker listing
                // reports in the same order.
                report.ReportSelectorPicker.SelectedIndex = report.ActiveReportList.IndexOf(report.ActiveReportList.First(node => node.Name == "Sales Overview"));
                // The switch is seen only in the page text, which then names the chosen report's
                // path.
                Assert.True(phone.Until(() => Web(phone.Shown).Text.Contains("/Finance Reports/Monthly/Sales Overview.wss")));
            }
        }

        /// <summary>
        /// The PDF a report gives opens in ReportDocumentPage: downloaded with the report instance's cookie and shown
        /// in the bundled viewer.
        /// </summary>
        [Fact]
        public void ReportPdfOpensInTheReportDocumentPage()
        {
            using (var phone = new Phone())
            {
                var shell = SignInToDemo(phone);
                OpenReport(phone, (ItemsViewModel)shell.ReportItemsViewModel, "g1-h1-n9");
                var report = Web(phone.Shown);
                // Following the report's PDF link is intercepted by the app, which downloads the
                // file and opens ReportDocumentPage.
                report.SimulateNavigation(report.Links.Single(link => link.Key == "PDF").Value);

                Assert.True(phone.Until(() => phone.Shown is ReportDocumentPage && Web(phone.Shown)?.Title == "PDF.js viewer"));
                var file = Web(phone.Shown).Url.Split("file=file://")[1];
                Assert.EndsWith("Cost_Centers.pdf", file);
                // A PDF begins with the %PDF header, so this shows real document content was
                // saved.
                Assert.StartsWith("%PDF", File.ReadAllText(file));
            }
        }

        /// <summary>
        /// The background job MainActivity schedules signs in with the active account, posts one notification for
        /// each document new since the list was last kept, and stays scheduled for the next hour. The open app keeps its
        /// session and its whole list, with the new document added.
        /// </summary>
        [Fact]
        public void BackgroundFetchNotifiesOfNewDocuments()
        {
            // As on the phone: caches on disk, not those of a test run.
            ModeDetector.OverrideModeDetector(new OnPhone());
            // Every prompt is accepted with the account password, and every alert message is
            // recorded so the end of the test can require that none appeared.
            UserDialogs.PromptResponder = config => System.Threading.Tasks.Task.FromResult(new PromptResult(true, "anna-secret"));
            var alerts = new System.Collections.Generic.List<string>();
            UserDialogs.AlertResponder = config =>
            {
                alerts.Add(config.Message);
                return System.Threading.Tasks.Task.CompletedTask;
            };
            try
            {
                using (var phone = new Phone())
                {
                    var account = new Account("Anna", phone.Server.Url.ToString(), "anna", "anna-secret", true, SettingType.Password);
                    var added = Locator.Current.GetService<IAccountManager>().AddAccount(account);
                    Assert.True(phone.Until(() => added.IsCompleted));
                    var settings = Locator.Current.GetService<IAccountSettingManager>();
                    // The root id makes the documents list start at that node of the server tree.
                    settings.GetAccountSetting(account.Identifier).RootId = "g1-h1-root";
                    new LoginViewModel().LoginCommand.Execute(null);
                    Assert.True(phone.Until(() => (Application.Current.MainPage?.BindingContext as AppShellViewModel)?.DocumentsItemsViewModel.Items?.Any() == true));
                    // The condition never holds, so this always waits out the full bound; it gives
                    // the app time to keep the list the job later compares against.
                    phone.Until(() => false, 2); // the list is kept

                    var folder = phone.Server.Data.Items.First(item => item.Name == "Documents");
                    // Added after the list was kept, so it is the only document the job can count
                    // as new.
                    folder.Elements.Add(new Stubs.Server.Item { Node = "n20", Type = "document", Name = "Budget", MimeType = "text/plain", Content = new byte[] { 65 }, Parent = folder });
                    var scheduler = (JobScheduler)phone.Activity.GetSystemService(Context.JobSchedulerService);
                    var notifications = ((NotificationManager)phone.Activity.GetSystemService(Context.NotificationService)).Notifications;
                    // The job runs while the app is in the background.
                    phone.Activity.PerformPause();
                    // Runs job id 1 at once instead of waiting for its schedule.
                    scheduler.RunJob(1);

                    Assert.True(phone.Until(() => notifications.Count > 0));
                    // Exactly one notification, titled with the new document's name.
                    Assert.Equal(new[] { "Budget" }, notifications.Values.Select(notification => notification.ContentTitle));
                    // 3600000 ms is 60 × 60 × 1000, one hour; the job is still pending after
                    // running.
                    Assert.Equal(3600000, scheduler.AllPendingJobs.Single().IntervalMillis);

                    phone.Activity.PerformResume();
                    var shell = (AppShellViewModel)Application.Current.MainPage.BindingContext;
                    var reports = (ItemsViewModel)shell.ReportItemsViewModel;
                    // The reports list is unchanged, so the shell was not rebuilt by the job.
                    Assert.Equal("Sales, Cost Centers", BrowseJobsTests.Names(reports));
                    ((IShellController)Shell.Current).OnFlyoutItemSelected(Shell.Current.Items.First(item => item.AutomationId == "documentTab"));
                    var listed = Open(phone, (ItemsViewModel)shell.DocumentsItemsViewModel, "g1-h1-n4");
                    // The open app's folder list gains the new document at its end.
                    Assert.True(phone.Until(() => BrowseJobsTests.Names(listed).EndsWith("Budget")));
                    reports.RefreshCommand.Execute(null);
                    // Finished rather than another end state shows the refresh still works with
                    // the app's session after the job signed in.
                    Assert.True(phone.Until(() => shell.Server.ItemResource.ContentState.State != VelreBex.Resource.State.Loading));
                    Assert.Equal(VelreBex.Resource.State.Finished, shell.Server.ItemResource.ContentState.State);
                    Assert.Empty(alerts);
                }
            }
            finally
            {
                // Restored even when an assertion fails, so other tests see the default detector
                // and no responders.
                ModeDetector.OverrideModeDetector(new DefaultModeDetector());
                UserDialogs.PromptResponder = null;
                UserDialogs.AlertResponder = null;
            }
        }

        /// <summary>
        /// A link the app is started with reaches the URL scheme handler through MainActivity, which opens the item
        /// it names.
        /// </summary>
        [Fact]
        public void LaunchLinkOpensTheItem()
        {
            using (var phone = new Phone())
            {
                SignInToDemo(phone);
                // A second activity launched with a VIEW intent whose data names item g1-h1-n9.
                var opened = new MainActivity { Intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("https://cloud.example/item/g1-h1-n9")) };
                // Create and resume run the activity's launch handling, which passes the link on.
                opened.PerformCreate(null);
                opened.PerformResume();

                // The item is a report, so success is the report page whose URL carries
                // id=g1-h1-n9.
                Assert.True(phone.Until(() => Shell.Current.CurrentPage is ReportWebViewPage page && Web(page)?.Url?.Contains("id=g1-h1-n9") == true));
                // Pauses the extra activity before the phone is disposed.
                opened.PerformPause();
            }
        }

        /// <summary>
        /// Signs in to the demo and dismisses the default report if it appears within the short
        /// wait, leaving the items page shown.
        /// </summary>
        private static AppShellViewModel SignInToDemo(Phone phone)
        {
            var shell = BrowseJobsTests.SignInDemo(phone);

            // The default report opens once the list is there.
            if (phone.Until(() => phone.Shown is ReportWebViewPage, 2))
            {
                phone.Activity.OnBackPressed();
            }

            Assert.True(phone.Until(() => phone.Shown is ItemsPage));
            return shell;
        }

        /// <summary>
        /// Requires the item id to be listed; the shown page is captured first so the wait can
        /// detect navigation. Returns null when the new page is not a list, such as a document or
        /// report.
        /// </summary>
        private static ItemsViewModel Open(Phone phone, ItemsViewModel items, string itemId)
        {
            Assert.True(phone.Until(() => items.Items?.Any(item => item.Id == itemId) == true));
            var shown = phone.Shown;
            items.NavigateToItem(itemId);
            Assert.True(phone.Until(() => phone.Shown != shown));
            return phone.Shown.BindingContext as ItemsViewModel;
        }

        /// <summary>
        /// The cast throws if the opened item is not a web report.
        /// </summary>
        private static ReportWebViewModel OpenReport(Phone phone, ItemsViewModel items, string itemId)
        {
            Open(phone, items, itemId);
            var report = (ReportWebViewModel)phone.Shown.BindingContext;
            Assert.True(phone.Until(() => report.State == State.Displaying));
            return report;
        }

        private static AWebView Web(Page page)
        {
            var view = page == null ? null : FindWeb(page);
            // Null when there is no page, no WebView in its tree, or its renderer is not yet a
            // WebViewRenderer.
            return view == null ? null : (Platform.GetRenderer(view) as WebViewRenderer)?.Control;
        }

        private static WebView FindWeb(Element element)
        {
            // Depth-first over logical children, returning the first WebView found in child order.
            return element as WebView ?? ((IElementController)element).LogicalChildren.Select(FindWeb).FirstOrDefault(found => found != null);
        }

        private sealed class OnPhone : IModeDetector
        {
            /// <summary>
            /// Reporting no unit test runner makes the app take its on-device paths.
            /// </summary>
            public bool? InUnitTestRunner() => false;
        }
    }
}
