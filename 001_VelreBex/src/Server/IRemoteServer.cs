/*
 * Extends the client server contract with what a remote backend needs: backend version, cache
 * server, session, connection and resource container handles, plus item and user-rights resources.
 * Its API covers reachability checks, login, waiting on login, fetching a SAML authentication URL
 * and logout, along with a toggle for automatic downloads.
 */
using VelreBex.Cache.Server;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Resource;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.SessionHandler;
using System.Threading.Tasks;

namespace VelreBex.Server
{
    public interface IRemoteServer : IServer
    {
        #region Interface

        #region protected

        SessionHandler.BackEndVersion BackEndVersion { get; }
        ICacheServer CacheServer { get; set; }

        /// <summary>
        /// Important Resources, that do have to be reloaded before the View is usable as
        /// represents.
        /// </summary>
        IResource<Group> ItemResource { get; }
        IResource<UserRights> UserRightsResource { get; }

        ISessionHandler SessionHandler { get; }
        IResourceContainer ResourceContainer { get; }

        IConnectionHandler ConnectionHandler { get; }

        #endregion

        #region API

        bool AutoDownloadEnabled { get; set; }
        Task<bool> Reachablility();
        Task Login();

        Task AwaitLogin();

        Task<string> GetSamlAuthUrl();

        Task Logout();

        #endregion


        #endregion
    }
}
