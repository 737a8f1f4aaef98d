/*
 * Chooses the first screen at launch. The constructor starts an async startup that clears
 * account-setting events and initializes the account manager. It then replaces the navigation root
 * with the login page when any account exists, or with the landing page otherwise.
 */
using VelreBex.Server.Session;
using ValsaNix.Models.Account;
using ValsaNix.Models.Settings;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.Login;
using ValsaNix.ViewModels.LandingPage;
using PropertyChanged;
using Splat;
using System.Threading.Tasks;

namespace ValsaNix.ViewModels.Startup
{
    [AddINotifyPropertyChangedInterface]
    public class StartupViewModel : INavigationModel
    {

        #region INavigationModel

        public NavigationType NavigationType => NavigationType.Replace;

        #endregion

        #region Constructors

        public StartupViewModel()
        {
            // The constructor returns before startup finishes, so the navigation happens later
            // from the awaited continuation.
            RunStartup();
        }

        /// <summary>
        /// Runs the startup so that any failure reaches the application's unhandled exception handler.
        /// </summary>
        private async void RunStartup()
        {
            await StartupApp();
        }



        #endregion

        #region Private Methods

        private async Task StartupApp()
        {
            var service = Locator.Current.GetService<IAccountSettingManager>();
            service.RemoveAllEvents();

            var accountService = Locator.Current.GetService<IAccountManager>();
            await accountService.Initialize(null);
            // NumberAccounts is read only after Initialize has completed, so the choice is based
            // on the loaded accounts.
            if (accountService.NumberAccounts > 0)
            {
                var navService = Locator.Current.GetService<INavigationService>();
                await navService.NavigateTo(new LoginViewModel(null));
            }
            else
            {
                var navService = Locator.Current.GetService<INavigationService>();
                await navService.NavigateTo(new LandingPageViewModel());
            }
        }
        #endregion

    }
}
