/*
 * Connects one user to a backend and keeps the session, connection handler, cache server and
 * resource container in step. The constructor registers this server with the resource container,
 * after the cache server when one exists, and subscribes to session, root id and connection events
 * so that a new session or root reloads the item list. Login runs through the session handler,
 * then fetches the theme and starts the connection handler. Save requests are tracked in
 * blockingTask so that Logout waits for them before it ends the session. When the connection
 * becomes reachable, a login starts; when it goes offline, the session handler enters offline
 * mode.
 */
using VelreBex.Cache.Server;
using VelreBex.Cache.Theme;
using VelreBex.Exception.Session;
using VelreBex.Model;
using VelreBex.Model.Item;
using VelreBex.Request;
using VelreBex.Request.Report;
using VelreBex.Resource;
using VelreBex.Server.ConnectionHandler;
using VelreBex.Server.Session;
using VelreBex.Server.SessionHandler;
using VelreBex.Server.User;
using VelreBex.UnifiedView.Request;
using NLog;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelreBex.Server
{
    public partial class RemoteServer : IRemoteServer
    {
        public bool AutoDownloadEnabled { get; set; } = !ModeDetector.InUnitTestRunner();

        private ICacheServer cacheServer;

        private IConnectionHandler connectionHandler;

        private IUser user;

        private Task loginTask;

        private readonly IList<Task> blockingTask = new List<Task>();

        private readonly object reloginOnRequestFailingLock = new object();

        private IResource<UserRights> userRights;

        public RemoteServer(IUser user) : this(user, Locator.Current.GetService<ISessionHandler>(), Locator.Current.GetService<ICacheServer>(), Locator.Current.GetService<IConnectionHandler>(), Locator.Current.GetService<IResourceContainer>()) { }

        public RemoteServer(IUser user, ISessionHandler sessionHandler) : this(user, sessionHandler, Locator.Current.GetService<ICacheServer>(), Locator.Current.GetService<IConnectionHandler>(), Locator.Current.GetService<IResourceContainer>()) { }

        public RemoteServer(IUser user, ICacheServer cacheServer) : this(user, Locator.Current.GetService<ISessionHandler>(), cacheServer, Locator.Current.GetService<IConnectionHandler>(), Locator.Current.GetService<IResourceContainer>()) { }

        public RemoteServer(IUser user, ISessionHandler sessionHandler, ICacheServer cacheServer, IConnectionHandler connectionHandler, IResourceContainer resourceContainer)
        {
            // ResourceContainer must be set first, because the CacheServer setter writes its
            // Servers list.
            this.ResourceContainer = resourceContainer;
            if (cacheServer != null)
            {
                cacheServer.FailOnNotFound = false;
            }
            // CacheServer is assigned before User, so the User setter can pass the user on to the
            // cache server.
            this.CacheServer = cacheServer;
            this.ConnectionHandler = connectionHandler;
            if (cacheServer != null)
            {
                // A session change reloads the item list the same way a root id change does, but
                // only when a cache server exists; after a logout there is nothing to load.
                sessionHandler.SessionChanged += (sender, session) =>
                {
                    if (!(session is UnauthorizedSession))
                    {
                        this.RootIdChanged(null, null);
                    }
                };
            }
            this.User = user;
            this.SessionHandler = sessionHandler;
            this.ConnectionHandler.Server = this;
        }

        public BackEndVersion BackEndVersion
        {
            get { return this.SessionHandler.BackEndVersion; } 
        }

        public ISessionHandler SessionHandler { get; }

        public IUser User
        {
            get => user;
            set
            {
                // Unsubscribes from the previous user, so that user's later root id changes no
                // longer reload this server's item list.
                if (this.user != null)
                {
                    this.user.RootIdChanged -= this.RootIdChanged;
                }

                this.user = value;

                if (this.user != null)
                {
                    this.user.RootIdChanged += this.RootIdChanged;
                }

                // Setting a null user leaves the cache server holding the previous user.
                if (this.CacheServer != null && this.user != null)
                {
                    CacheServer.User = this.User;
                }
            }
        }

        public IConnectionHandler ConnectionHandler
        {
            get { return this.connectionHandler; }
            set
            {
                // Detaches the old handler, so its ConnectionChanged events and its Server
                // back-reference stop pointing at this instance.
                if (this.connectionHandler != null)
                {
                    this.connectionHandler.ConnectionChanged -= this.ConnectionChanged;
                    this.connectionHandler.Server = null;
                }

                this.connectionHandler = value;

                // In the background no ConnectionChanged subscription is made, so reachability
                // changes never trigger a login there.
                if (!VelreBex.IsInBackground)
                {
                    this.connectionHandler.ConnectionChanged += this.ConnectionChanged;
                }

                this.connectionHandler.Server = this;
            }
        }

        /// <summary>
        /// Each read builds a new RetrieveList from the current RootId, so the resource follows
        /// root changes; a null user gives a null Root.
        /// </summary>
        public IResource<Group> ItemResource =>
            this.ResourceContainer.GetResource<Group>(new RetrieveList
            {
                Root = this.User?.RootId,
                Types = new[] { "reports", "adhocreports", "documents", "storedViews" }
            });

        public IResource<UserRights> UserRightsResource
        {
            get
            {
                // Created once on first read and cached, with auto reload turned off, so later
                // reads return the same resource.
                if (this.userRights == null)
                {
                    var request = new UserRightsRequest();
                    this.userRights = this.ResourceContainer.GetResource(request);
                    this.userRights.AutoReloadEnabled = false;
                }
                return this.userRights;
            }
        }

        public ICacheServer CacheServer
        {
            get => this.cacheServer;
            set
            {
                this.cacheServer = value;
                if (value != null)
                {
                    // The cache server is listed before this server; without a cache server, only
                    // this server is registered.
                    this.ResourceContainer.Servers = new IServer[] { value, this };
                }
                else
                {
                    this.ResourceContainer.Servers = new IServer[] { this };
                }
            }
        }

        public IResourceContainer ResourceContainer { get; }

        public async Task<bool> Reachablility()
        {
            return await this.SessionHandler.TestReachability(this.User.Uri).ConfigureAwait(false);
        }

        public async Task<bool> Credentials()
        {
            var success = await this.SessionHandler.TestCredentials(this.User).ConfigureAwait(false);
            // The credential check needs no lasting session, so a successful check fetches the
            // theme and then logs out. The returned task is not awaited, so this method returns
            // before those steps finish.
            if (success)
            {
                this.FetchThemeAndLogout(true);
            }
            return success;
        }

        public async Task Login()
        {
            // The task is stored before it is awaited, so AwaitLogin and Logout can observe a
            // login that is still running.
            this.loginTask = this.SessionHandler.Login(this.User);
            try
            {
                await this.loginTask.ConfigureAwait(false);

                if (!VelreBex.IsInBackground)
                {
                    this.FetchThemeAndLogout();

                    connectionHandler?.Start();
                }
            }
            catch (LoginException e)
            {
                if (!VelreBex.IsInBackground)
                {
                    this.connectionHandler?.LoginFailed(e);
                }
                // Both catch blocks rethrow, so callers still see the failure after it is reported
                // or logged.
                throw;
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e.Message);
                throw;
            }
        }

        public Task AwaitLogin()
        {
            // Returns null if Login has never been called.
            return this.loginTask;
        }

        public async Task<string> GetSamlAuthUrl()
        {
            var samlAuthUrl = await SessionHandler.RequestSamlAuthUrl(this.User);
            return samlAuthUrl.IdpUrl;
        }

        async Task<TResponse> IServer.FetchRequest<TResponse>(IRequest<TResponse> request, bool reloginOnFailure)
        {
            // The fetch starts before the switch, so save and non-save requests begin the same
            // way.
            var fetchTask = Fetch(request, reloginOnFailure);
            switch (request)
            {
                case SaveItemRequest _:
                case SaveStoredViewRequest _:
                    {
                        // The continuation completes whether the save succeeds or fails, so
                        // Logout's WhenAll waits for the save without rethrowing its error.
                        var blocking = fetchTask.ContinueWith(_ => {});
                        lock (blockingTask)
                        {
                            blockingTask.Add(blocking);
                        }
                        var result = await fetchTask;
                        lock (blockingTask)
                        {
                            blockingTask.Remove(blocking);
                        }
                        return result;
                    }

                default:
                    return await fetchTask;
            }
        }

        public async Task Logout()
        {
            Task[] pending;
            // A copy is taken under the lock and awaited outside it, so saves finishing meanwhile
            // can still remove themselves.
            lock (blockingTask)
            {
                pending = blockingTask.ToArray();
            }
            await Task.WhenAll(pending);
            // A faulted login task makes Logout throw here, before the session is ended;
            // UpdateUser catches that and continues.
            await (this.loginTask ?? Task.CompletedTask).ConfigureAwait(false);

            this.ConnectionHandler?.LoggedOut();

            await this.SessionHandler.Logout(this.User).ConfigureAwait(false);
            this.Log().Info("Logged out");
        }

        public async Task UpdateUser(IUser newUser)
        {
            try
            {
                await this.Logout();
            }
            catch (System.Exception ex)
            {
                this.Log().Warn($"Update User: Logging out old user failed! {ex}");
            }
            // The new user is set even when the old user's logout failed.
            this.User = newUser;
            await this.Login();

            // Runs after the new login, so all resources reload under the new user's session.
            this.ResourceContainer?.ReloadAll();
        }

        private void RootIdChanged(object sender, string e)
        {
            if (!VelreBex.IsInBackground)
            {
                this.ItemResource?.Reload(false);
            }
        }

        private void ConnectionChanged(object sender, Connection connection)
        {
            switch (connection)
            {
                case Connection.Reachable:
                    {
                        // In the background a reachable connection is ignored, and Login is
                        // likewise not triggered from this path.
                        if (VelreBex.IsInBackground)
                        {
                            break;
                        }
                        // Logs in again only while the handler holds no LoginError, so a failed
                        // login is not retried on each reachability change.
                        this.ConnectionHandler.Stop();
                        if(ConnectionHandler.LoginError == null)
                        {
                            Login();
                        }
                        break;
                    }
                case Connection.Offline:
                    // Unlike the reachable case, this runs in the background too.
                    this.SessionHandler.EnterOfflineMode(this.User.Uri);
                    break;
            }
        }

        private async Task FetchThemeAndLogout(bool logout = false)
        {
            // The theme is requested by the user's Identifier.
            var themeRequest = new ThemeRequest(this.User.Identifier);
            try
            {
                await FetchTheme(themeRequest);
                async Task FetchTheme(ThemeRequest fetchThemeRequest)
                {
                    var theme = await this.Fetch(fetchThemeRequest, false);
                    // Works only when the cache server is the concrete CacheServer. For any other
                    // implementation, the cast gives null and the resulting exception is logged by
                    // the catch below.
                    Locator.Current.GetService<IThemeHandler>().UpdateTheme(this.User, theme, ((this.CacheServer as Cache.Server.CacheServer).CacheHandler));
                }
            }
            catch (System.Exception e)
            {
                this.Log().Warn(e);
            }
            finally
            {
                // In the finally block, so a requested logout happens even when the theme fetch
                // fails.
                if (logout)
                {
                    await this.Logout();
                }
            }
        }
    }
}
