/*
 * Navigation model for the main tab bar screen, carrying the remote server it uses.
 */
using VelreBex.Server;
using ValsaNix.Navigation;

namespace ValsaNix.ViewModels.TabBar
{
    public interface IMainViewModel : INavigationModel
    {
        IRemoteServer Server { get; set; }
    }
}
