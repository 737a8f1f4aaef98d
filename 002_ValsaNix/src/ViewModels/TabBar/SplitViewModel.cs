/*
 * A replacing view model whose Server reads and writes through to the AppShellViewModel it creates
 * as MasterModel.
 */
using VelreBex.Server;
using ValsaNix.Navigation;

namespace ValsaNix.ViewModels.TabBar
{
  public class SplitViewModel : IMainViewModel, INavigationModel
  {
    public NavigationType NavigationType => NavigationType.Replace;

    public IRemoteServer Server
    {
      get => MasterModel.Server;
      set => MasterModel.Server = value;
    }

    public AppShellViewModel MasterModel { set; get; } = new AppShellViewModel();
  }
}
