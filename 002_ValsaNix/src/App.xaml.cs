/*
 * Sets up the Xamarin.Forms application. The constructor starts App Center, initialises SQLite,
 * fills the Splat Locator with services and page-to-view-model pairs, applies the device culture
 * and shows the startup view. Analytics stay off until a stored consent flag enables them. A
 * delayed prompt asks for that consent once, and its task is exposed through AnalyticRequestTask.
 * The Locator is shared state, so OnSleep and the navigation registrations rely on
 * InjectDependencies having run earlier in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using VelreBex;
using VelreBex.Cache;
using VelreBex.Cache.Filesystem;
using VelreBex.Cache.ItemCache;
using VelreBex.Cache.Theme;
using VelreBex.Helper;
using VelreBex.Resx;
using VelreBex.Server;
using ValsaNix.Extensions;
using ValsaNix.Helpers;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Adhoc;
using ValsaNix.ViewModels.Adhoc.Edit;
using ValsaNix.ViewModels.Adhoc.Style;
using ValsaNix.ViewModels.Document;
using ValsaNix.ViewModels.Items;
using ValsaNix.ViewModels.LandingPage;
using ValsaNix.ViewModels.Log;
using ValsaNix.ViewModels.Login;
using ValsaNix.ViewModels.Report;
using ValsaNix.ViewModels.Reports;
using ValsaNix.ViewModels.Settings;
using ValsaNix.ViewModels.Settings.GroupHierarchy;
using ValsaNix.ViewModels.Settings.Licenses;
using ValsaNix.ViewModels.Startup;
using ValsaNix.ViewModels.TabBar;
using ValsaNix.Views.Account;
using ValsaNix.Views.AdHoc;
using ValsaNix.Views.AdHoc.Edit;
using ValsaNix.Views.Document;
using ValsaNix.Views.Log;
using ValsaNix.Views.Login;
using ValsaNix.Views.Navigation.Items;
using ValsaNix.Views.Report;
using ValsaNix.Views.Settings;
using ValsaNix.Views.Settings.Licenses;
using ValsaNix.Views.Startup;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ItemsPage = ValsaNix.Views.Navigation.Items.ItemsPage;

namespace ValsaNix
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // App Center starts first, with collection enabled only if a consent flag was already
            // stored, so a first launch sends nothing until the user answers the prompt.
            ConfigureAppCenter();
            // The SQLite native provider is initialised before InjectDependencies, which reads
            // account settings from the Akavache secure cache that keeps its data in SQLite.
            SQLitePCL.Batteries_V2.Init();

            InjectDependencies();
            SetCulture();

            // The startup view is built after the Locator is filled and AppResources.Culture is
            // set, so both are in place for anything it constructs.
            MainPage = new StartupView() { BindingContext = new StartupViewModel() };
            
            // The consent prompt is started but not awaited, so the constructor returns at once;
            // the task is kept so other code can await or observe the pending prompt.
            AnalyticRequestTask = AskForAnalyticsPermission();
        }

        private Task analyticRequestTask;
        public Task AnalyticRequestTask
        {
            get { return analyticRequestTask; }
            // PropertyChanged is raised only when a different task object is assigned; assigning
            // the same task again does nothing.
            private set
            {
                if (Equals(analyticRequestTask, value))
                    return;

                analyticRequestTask = value;
                OnPropertyChanged();
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // Resolves the ISleepNotifier constant registered in InjectDependencies, so every
            // suspend reaches that one instance.
            Locator.Current.GetService<ISleepNotifier>().Sleep();
        }

        private static void ConfigureAppCenter()
        {
            AppCenter.Start(
                "ios=<ios-app-secret>;android=<android-app-secret>;",
                typeof(Analytics), typeof(Crashes));
            // The consent flag defaults to false when it was never stored. The key matches the one
            // written by AskForAnalyticsPermission, which is how a saved answer takes effect on
            // the next launch.
            AppCenter.SetEnabledAsync(Preferences.Get("zalvonix.analytics_permission", false));
        }

        private AccountSettingManager InitializeAccountSettingManager()
        {
            AccountSettingManager manager;

            try
            {
                // Wait blocks until the secure cache answers, so the constructor stalls on this
                // read; a stored null also falls back to a new manager.
                manager = Akavache.BlobCache.Secure.GetObject<AccountSettingManager>(AccountSettingManager.CacheKey).Wait();
                 if (manager == null)
                    manager = new AccountSettingManager();
            }
            catch (KeyNotFoundException)
            {
                  // Akavache reports a key that was never saved as KeyNotFoundException, so a
                  // first run gets an empty manager instead of a crash.
                  manager = new AccountSettingManager();
            }

            return manager;
        }

        private void SetCulture()
        {
            var assembly = typeof(AppResources).GetTypeInfo().Assembly;
            // Writes every embedded resource name to debug output only; this loop has no effect on
            // which culture is chosen.
            foreach (var res in assembly.GetManifestResourceNames())
                System.Diagnostics.Debug.WriteLine("found resource: " + res);
            
            // Only iOS and Android ask the platform ILocalize service for the device culture; on
            // other platforms AppResources.Culture is left as it was.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                var currentCultureInfo = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                // Setting AppResources.Culture makes later resource lookups, such as the analytics
                // prompt texts, use the device language.
                AppResources.Culture = currentCultureInfo;
                DependencyService.Get<ILocalize>().SetLocale(currentCultureInfo);
            }
        }

        private void InjectDependencies()
        {
            // Each of the three interfaces gets its own FilesystemHandler instance, so any state
            // held by one handler is not shared with the other two.
            Locator.CurrentMutable.RegisterConstant<IAccountFilesystemHandler>(new FilesystemHandler());
            Locator.CurrentMutable.RegisterConstant<IFilesystemHandler>(new FilesystemHandler());
            Locator.CurrentMutable.RegisterConstant<ICacheItemFilesystemHandler>(new FilesystemHandler());
            Locator.CurrentMutable.RegisterConstant(UserDialogs.Instance);
            Locator.CurrentMutable.RegisterConstant<INavigationService>(new FormsNavigationService());
            Locator.CurrentMutable.RegisterConstant<IStartupNavigationService>(new StartupNavigationService());
            // Register takes a factory that Splat runs on every resolve, so each request gets
            // whatever DependencyService returns at that moment; the SAML service below is instead
            // created once, on its first request.
            Locator.CurrentMutable.Register(() => DependencyService.Get<Views.AdHoc.ICellSizeHandler>());
            Locator.CurrentMutable.Register(() => DependencyService.Get<ITextMeasure>());
            Locator.CurrentMutable.RegisterLazySingleton<ISamlService>(() => new SamlService());
            Locator.CurrentMutable.RegisterConstant<IVersionService>(new VersionService());
            
            VelreBex.VelreBex.Init();
            var accountManager = new AccountManager();
            Locator.CurrentMutable.RegisterConstant<IAccountManager>(accountManager);

            // The account setting manager is loaded before it is registered, so consumers receive
            // the persisted settings or a new instance rather than null.
            var accountSettingManager = InitializeAccountSettingManager();
            Locator.CurrentMutable.RegisterConstant<IAccountSettingManager>(accountSettingManager);

            Locator.CurrentMutable.RegisterConstant<ISleepNotifier>(new SleepNotifier());
            
            // Each Register call pairs a page type with its view model type on the single
            // INavigationService constant registered above, which is why these calls must follow
            // that registration.
            Locator.Current.GetService<INavigationService>().Register<AccountCreationPage, AccountViewModel>();
            Locator.Current.GetService<INavigationService>().Register<SamlAuthPage, SamlViewModel>();
            Locator.Current.GetService<INavigationService>().Register<SamlLogoutPage, SamlLogoutViewModel>();
            Locator.Current.GetService<INavigationService>().Register<SettingsPage, SettingsViewModel>();
            Locator.Current.GetService<INavigationService>().Register<GroupHieararchyPage, GroupHierarchyViewModel>();
            Locator.Current.GetService<INavigationService>().Register<LicensesPage, LicenseViewModel>();
            Locator.Current.GetService<INavigationService>().Register<AdHocTabBarPage, AdHocTabBarViewModel>();
            Locator.Current.GetService<INavigationService>().Register<EditAdHocPage, EditAdHocViewModel>();
            Locator.Current.GetService<INavigationService>().Register<DetailAdHocPage, DetailAdHocViewModel>();
            Locator.Current.GetService<INavigationService>().Register<DimensionSetPage, DimensionSetViewModel>();
            Locator.Current.GetService<INavigationService>().Register<EditFilterPage, EditFilterViewModel>();
            Locator.Current.GetService<INavigationService>().Register<StoredViewPage, StoredViewViewModel>();
            Locator.Current.GetService<INavigationService>().Register<EditStoredViewPage, EditStoredViewViewModel>();
            Locator.Current.GetService<INavigationService>().Register<LogPage, LogViewModel>();
            Locator.Current.GetService<INavigationService>().Register<DocumentPage, DocumentViewModel>();
            Locator.Current.GetService<INavigationService>().Register<ReportWebViewPage, ReportWebViewModel>();
            Locator.Current.GetService<INavigationService>().Register<ReportDocumentPage, ReportDocumentViewModel>();
            Locator.Current.GetService<INavigationService>().Register<ItemsPage, ItemsViewModel>();
            Locator.Current.GetService<INavigationService>().Register<Shell.SplitViewPage, SplitViewModel>();
            Locator.Current.GetService<INavigationService>().Register<StartupView, StartupViewModel>();
            Locator.Current.GetService<INavigationService>().Register<LoginPage, LoginViewModel>();
            Locator.Current.GetService<INavigationService>().Register<Views.LandingPage.LandingPageView, LandingPageViewModel>();
            Locator.Current.GetService<INavigationService>().Register<AccountListView, AccountListViewModel>();
            Locator.CurrentMutable.RegisterConstant<ICacheItemHandler>(new DocumentCacheHandler());
            Locator.CurrentMutable.RegisterConstant<IXamarinFormsDevice>(new FormsDeviceWrapper());
            Locator.CurrentMutable.RegisterConstant<IUrlSchemeHandler>(new UrlSchemeHandler());
            Locator.CurrentMutable.RegisterConstant<ISecureStorage>(new SecureStorageDevice());
            Locator.CurrentMutable.RegisterConstant<IThemeHandler>(new Models.ThemeHandler());
            Locator.CurrentMutable.RegisterConstant<IFileSystem>(new System.IO.Abstractions.FileSystem());
            
            Locator.CurrentMutable.RegisterConstant<IFormatFinder>(new FormatFinder());
            // The two IDecoratorFactory and two IStyleFormatExtractor registrations are told apart
            // only by the contracts "Style" and "Format"; a lookup without a contract matches
            // neither.
            Locator.CurrentMutable.RegisterConstant<IDecoratorFactory>(new StyleDecoratorFactory(), "Style");
            Locator.CurrentMutable.RegisterConstant<IDecoratorFactory>(new FormatDecoratorFactory(), "Format");
            Locator.CurrentMutable.RegisterConstant<IStyleFormatExtractor>(new StyleExtractor(), "Style");
            Locator.CurrentMutable.RegisterConstant<IStyleFormatExtractor>(new FormatExtractor(), "Format");

            // Any platform other than "iOS" gets DroidAppShell; both shells are paired with the
            // same AppShellViewModel.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {//iOS
                Locator.Current.GetService<INavigationService>().Register<Shell.AppShell, AppShellViewModel>();
            }
            else // assuming Android
            {
                Locator.Current.GetService<INavigationService>().Register<Shell.DroidAppShell, AppShellViewModel>();
            }
        }

        private async Task SetUserId()
        {
            // The one-second delay puts off the check and any prompt until after launch.
            await Task.Delay(TimeSpan.FromSeconds(1));

            string userId;
            // A stored id is reused without prompting; otherwise the entered text becomes the id.
            // Either way it is written back and passed to App Center as the user id.
            if (Preferences.ContainsKey("user_id"))
            {
                userId = Preferences.Get("user_id", null);
            }
            else
            {
                var result =
                    await Locator.Current.GetService<IUserDialogs>()
                        .PromptAsync("Enter your name, so we can contact you about crashes.", "BETA ONLY!!!",
                            "Done", "Cancel");
                userId = result.Value;
            }

            Preferences.Set("user_id", userId);
            AppCenter.SetUserId(userId);
        }

        private async Task AskForAnalyticsPermission()
        {
            // Awaiting the delay first hands control back to the constructor at once; the dialog
            // is requested two seconds later.
            await Task.Delay(TimeSpan.FromSeconds(2));

            // Example: on a first launch the key is absent, so ConfigureAppCenter has left App
            // Center disabled. The user taps Allow, the key is stored as true and App Center is
            // enabled. On the next launch the key exists, so this block is skipped and
            // ConfigureAppCenter reads true.
            if (!Preferences.ContainsKey("zalvonix.analytics_permission"))
            {
                var config = new ConfirmConfig
                {
                    Title = AppResources.AnalyticsPermisson_Title,
                    Message = AppResources.AnalyticsPermisson_Message,
                    OkText = AppResources.AnalyticsPermisson_Allow,
                    CancelText = AppResources.AnalyticsPermisson_DontAllow
                };

                var allowed = await Locator.Current.GetService<IUserDialogs>().ConfirmAsync(config);
                // Storing either answer makes the key present, so later launches never prompt
                // again and ConfigureAppCenter enables or disables App Center from the saved
                // value.
                Preferences.Set("zalvonix.analytics_permission", allowed);
                await AppCenter.SetEnabledAsync(allowed);
            }
        }
    }
}
