/*
 * Backs the landing page with two commands: one signs in to a demo server with fixed credentials
 * and opens the main UI, the other opens account creation that leads on to login. TryCommand
 * awaits LoginToDemoCloud and hands the logged-in server to a split view on iOS tablets or to the
 * app shell elsewhere. LoginCommand builds an account view model with a callback command that,
 * when run, opens the login page as a modal without history. The page reports
 * NavigationType.Replace to the navigation service.
 */
using VelreBex.Server;
using VelreBex.Server.User;
using VelreBex.UnifiedView.Model;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Account;
using ValsaNix.ViewModels.Login;
using ValsaNix.ViewModels.TabBar;
using ValsaNix.Views;
using Microsoft.AppCenter.Analytics;
using PropertyChanged;
using Splat;
using System;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValsaNix.ViewModels.LandingPage
{
    [AddINotifyPropertyChangedInterface]
    public class LandingPageViewModel : INavigationModel
    {
        public const string DemoIdentifier = "04030201-0605-0807-0901-020304050607";
        /// <summary>
        /// Read from Xamarin.Essentials preferences on every access and falls back to the default
        /// when no value is stored, so a stored value takes effect on the next demo login.
        /// </summary>
        private static string DemoServerUrl => Xamarin.Essentials.Preferences.Get("zalvonix.demo_server_url", "https://demo.example");
        private const string DemoUsername = "test";

        private string DemoPassword => "DEMO_PASSWORD_PLACEHOLDER";

        public LandingPageViewModel()
        {
            // Login completes before any navigation, so both branches receive an already logged-in
            // server; an exception from the login ends the command before navigating.
            TryCommand = new Command(async () => 
            {
                // Records an App Center analytics event before the login starts.
                Analytics.TrackEvent("Login to Demo");
                var server = await LoginToDemoCloud();

                if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == "iOS")
                {
                    // The split view is given its server before it is navigated to, unlike the
                    // shell below.
                    SplitViewModel splitVM = new SplitViewModel();

                    splitVM.Server = server;

                    await Locator.Current.GetService<INavigationService>().NavigateTo(splitVM);
                }     
                else
                {
                    AppShellViewModel appVM = new AppShellViewModel();

                    // Given once the shell is shown, as after a login, so the report group page it may ask for
                    // opens over the shell and not over this page, which the shell replaces.
                    await Locator.Current.GetService<INavigationService>().NavigateTo<AppShellViewModel>(appVM);

                    appVM.Server = server;
                }
                
            });

            LoginCommand = new Command(async () => 
            {
                Analytics.TrackEvent("Create Account from Landing Page");

                // Not run here: it is handed to AccountViewModel as its third argument and opens
                // the login page only when invoked.
                var savedCommand = new Command(async () =>
                {
                    LoginViewModel loginVM = new LoginViewModel(null)
                    {
                        NavigationType = NavigationType.NoHistoryModal
                    };
                    // The shared static flag is set false before the login page is shown.
                    LoginViewModel.IsInitalAutoLoginAttempt = false;                                       

                    await Locator.Current.GetService<INavigationService>().NavigateTo(loginVM);
                });

                AccountViewModel accountVM = new AccountViewModel(null, false, savedCommand);

                await accountVM.NavigateTo();
            });
        }

        public NavigationType NavigationType => NavigationType.Replace;

        public ICommand TryCommand { get; set; }

        public ICommand LoginCommand { get; set; }
        
        /// <summary>
        /// Builds a user from the demo constants, with the identifier parsed from DemoIdentifier
        /// and the URL read from preferences, awaits Login on a new RemoteServer and returns it;
        /// exceptions from parsing the URL or from Login pass to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<IRemoteServer> LoginToDemoCloud()
        {
            IUser user = new ZalvonixUser()
            {
                Username = DemoUsername,
                Password = DemoPassword,
                Uri = new Uri(DemoServerUrl),
                Identifier = new Guid(DemoIdentifier)
            };

            RemoteServer server = new RemoteServer(user);

            await server.Login();

            return server;
        }
    }
}
