/*
 * Chooses the first screen at startup. It initializes the account manager resolved from Splat's
 * locator, then opens the login view if at least one account exists and the landing page
 * otherwise.
 */
using ValsaNix.Models.Account;
using System.Threading.Tasks;
using ValsaNix.Navigation;
using ValsaNix.ViewModels.LandingPage;
using ValsaNix.ViewModels.Login;
using Splat;

namespace ValsaNix.ViewModels.Startup
{
    public class StartupNavigationService : IStartupNavigationService
    {
        public async Task<INavigationModel> InitalModel()
        {
            var manager = Locator.Current.GetService<IAccountManager>();
            // Initialize is awaited before NumberAccounts is read, so the count comes from the
            // initialized manager.
            await manager.Initialize(null);
            if (manager.NumberAccounts > 0)
            {
                return new LoginViewModel(null);
            }
            return new LandingPageViewModel();
        }
    }
}
