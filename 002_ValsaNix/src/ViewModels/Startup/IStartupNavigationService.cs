/*
 * Asynchronously supplies the navigation model the app starts on.
 */
using ValsaNix.Navigation;
using System.Threading.Tasks;

namespace ValsaNix.ViewModels.Startup
{
    public interface IStartupNavigationService
    {
        Task<INavigationModel> InitalModel();
    }
}
