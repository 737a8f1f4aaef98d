using System.Threading.Tasks;
using VelreBex.Server;
using VelreBex.Server.User;
using ValsaNix.Navigation;
using Splat;

namespace ValsaNix.ViewModels.Login
{
    /// <summary>
    /// Runs the single sign-on of a user in the <see cref="SamlViewModel"/>'s page and hands back the response the
    /// identity provider gives.
    /// </summary>
    public class SamlService : ISamlService
    {
        private SamlViewModel samlViewModel;

        public async Task<string> GetSamlResponse(ISamlUser user)
        {
            var viewModel = new SamlViewModel(user);
            samlViewModel = viewModel;
            // The response task is taken before the page is shown, so a response given at once is not lost.
            var response = viewModel.RetrieveSamlResponse();
            await Locator.Current.GetService<INavigationService>().NavigateTo(viewModel);
            return await response;
        }

        public async Task DismissSamlViewModel()
        {
            var viewModel = samlViewModel;
            samlViewModel = null;
            if (viewModel != null)
            {
                await Locator.Current.GetService<INavigationService>().NavigateBackFrom(viewModel);
            }
        }
    }
}
