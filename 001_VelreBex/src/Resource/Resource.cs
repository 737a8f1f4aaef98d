using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using VelreBex.Request;
using VelreBex.Server;
using Splat;

namespace VelreBex.Resource
{
    /// <summary>
    /// Represents a branch of the Model that is requested from a Server.
    /// Internally keeps track of states and changes.
    /// </summary>
    /// <typeparam name="T">The response event type of the request</typeparam>
    public partial class Resource<T> : IResource<T>, IAbstractResource, IEnableLogger where T : class, IResponse
    {
        private readonly object contentStateLock = new object();
        private IServer[] servers = new IServer[0];
        /// <summary>
        /// By default any state except Loading counts as invalid, so a non-forced reload is skipped
        /// only while a load is running.
        /// </summary>
        public IResourceInvalidation<T> Invalidation { get; set; } = new LambdaResourceInvalidation<T>((state, _) => state.State != State.Loading);

        private bool autoReloadEnabled = true;
        private Task reloadTask;
        private CancellationTokenSource cancellation;

        public event EventHandler<ContentState<T>.Update> OnChange
        {
            add
            {
                // A new observer first gets the current state synchronously, with Old null, and is
                // added afterwards.
                value(this, new ContentState<T>.Update(null, ContentState));
                InternalOnChange += value;
                if (AutoReloadEnabled)
                {
                    LogReload(false, "new observer");
                    // The returned task is discarded, so the observer learns the outcome only
                    // through OnChange.
                    _ = Reload(force: false);
                }
            }
            remove => InternalOnChange -= value;
        }

        private event EventHandler<ContentState<T>.Update> InternalOnChange;
        private ContentState<T> contentState;
        public virtual ContentState<T> ContentState
        {
            get => contentState;
            protected set
            {
                var oldState = contentState;
                contentState = value;
                // Observers run synchronously on the setting thread, which may be a fetch
                // continuation thread.
                InternalOnChange?.Invoke(this, new ContentState<T>.Update(oldState, value));
            }
        }

        public IServer[] Servers
        {
            get => servers;
            set
            {
                // Array Equals is reference equality, so a new array holding the same servers
                // still forces a reload. Null is stored but never triggers a reload.
                var triggerReload = value != null && AutoReloadEnabled && !value.Equals(Servers);
                servers = value;
                if (triggerReload)
                {
                    LogReload(true, "new server");
                    _ = Reload(force: true);
                }
            }
        }
        public DateTime LastUpdate { get; private set; }

        private IRequest<T> request;
        public IRequest<T> Request
        {
            get => request;
            set
            {
                // value must not be null, because Equals is called on it.
                var triggerReload = AutoReloadEnabled && !value.Equals(Request);
                request = value;
                if (triggerReload)
                {
                    LogReload(true, "new request");
                    _ = Reload(force: true);
                }
            }
        }
        public bool AutoReloadEnabled
        {
            get => autoReloadEnabled;
            set
            {
                if (value && !AutoReloadEnabled)
                {
                    LogReload(false, "auto reload enabled");
                    _ = Reload(force: false);
                }

                autoReloadEnabled = value;
            }
        }

        /// <summary>
        /// Used only for logging. Prefers the cache key, then ToString.
        /// </summary>
        private string ResourceName => (Request as ICacheRequest<T>)?.CacheKey ?? Request?.ToString() ?? "(No request)";

        /// <summary>
        /// Update the state of the resource with the argument.
        /// This also causes all observers to receive the update.
        /// </summary>
        /// <param name="resource">The new state</param>
        public void Update(T resource)
        {
            // Keeps State, Exception and flags. Only Content is replaced, and observers are
            // notified.
            var newState = ContentState;
            newState.Content = resource;
            ContentState = newState;
        }

        /// <summary>
        /// The same as Reload(force: true) but can be called parallel with Reload(force: false) which might still be running.
        /// ContentState.IsUserInitiated will indicate if ANY of the pending reloads have been user initiated.
        /// </summary>
        /// <returns>A Task ending when the command completed</returns>
        public async Task UserReload()
        {
            // Uses the same lock as ReloadFromServer so this read-modify-write cannot interleave
            // with a content update.
            lock (contentStateLock)
                ContentState = ContentState.SetUserInitiated(true);

            await Reload(true);
        }

        public async Task Reload(bool force)
        {
            await Reload(force, Servers);
        }

        /// <summary>
        /// Checks if the Resource should be invalidated based on the IResourceInvalidation invalidator.
        /// This also causes a waiting call to Reload if resource loading is disabled and there is a call to Reload in progress.
        /// </summary>
        /// <param name="force">Skip the invalidation</param>
        private async Task<bool> ShouldReload(bool force)
        {
            // With no servers or no request there is nothing to load.
            if (Servers.Length == 0 || Request == null)
                return false;
            
            // A null Invalidation means reload, because only an explicit false skips.
            if (!force && Invalidation?.InvalidateResource(ContentState, LastUpdate) == false)
            {
                // When skipping, wait for the running reload so the caller returns after it ends.
                // Its failure is swallowed here.
                if (reloadTask != null)
                {
                    try
                    {
                        await reloadTask.ConfigureAwait(false);
                        return false;
                    }
                    catch
                    {
                        return false;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reloads a Resource from all (Servers ?? this.Servers) and terminates when all servers received all data.
        /// </summary>
        /// <param name="servers">The Servers on which the Resource is requested</param>
        /// <param name="token">The token to cancel this Reload</param>
        /// <returns>A Task terminating when all servers received all data</returns>
        private Task ReloadFromAllServers(IServer[] servers, CancellationToken token)
        {
            // Completes when every server finishes, and faults if any one fails.
            return Task.WhenAll(servers.Select(server => ReloadFromServer(server, token)));
        }
        
        /// <summary>
        /// Load the Resource at this server and update the current state if it is newer. Stops execution if cancellationToken is triggered
        /// </summary>
        /// <param name="server">The server to load the data from</param>
        /// <param name="token">The token to cancel the task</param>
        /// <returns>A Task terminating when the data is loaded or the token is cancelled</returns>
        private Task<T> ReloadFromServer(IServer server, CancellationToken token)
        {
            return server.FetchRequest(Request, true).ContinueWith<T>(task =>
            {
                // Checked only after the fetch ends, so a cancelled reload discards the result
                // instead of stopping the fetch.
                token.ThrowIfCancellationRequested();

                // Result rethrows a faulted fetch as AggregateException, faulting this
                // continuation.
                var response = task.Result;
                lock (contentStateLock)
                {
                    // Equal or newer timestamps win unless content is missing or invalidated.
                    // Example: content stored at 10:00 and a response stored at 09:59 is dropped.
                    // No response (a cache miss) leaves the content as it is.
                    if (response != null && ((contentState.Content == null || contentState.IsInvalidated) ||
                        response.StoredTimestamp >= contentState.Content.StoredTimestamp))
                    {
                        // Only a remote server's response clears the invalidated and
                        // user-initiated flags. A cache answer keeps them.
                        ContentState = ContentState.SetContent(response, server is IRemoteServer);
                        // Local time, and it moves only when content is accepted.
                        LastUpdate = DateTime.Now;
                    }
                }

                return response;
            });
        }

        /// <summary>
        /// If "Servers" is set reload the content from all servers till one says it is not expired.
        /// Stops if cancellationToken is cancelled.
        /// </summary>
        /// <param name="servers">The Servers to load from</param>
        /// <param name="token">The token to cancel the task</param>
        /// <param name="serverIndex">The index of the first server to retrieve from</param>
        private async Task ReloadWhenExpired(IServer[] servers, CancellationToken token, int serverIndex = 0)
        {
            // Servers are tried in order. The next one is asked only when this response is expired
            // or this load failed.
            token.ThrowIfCancellationRequested();

            if (servers.Count() > serverIndex)
            {
                var server = servers[serverIndex];
                try
                {
                    T response = await ReloadFromServer(server, token);
                    // Assumes Request implements IExpiringRequest; otherwise the cast yields null.
                    var isExpired = await (Request as IExpiringRequest<T>).IsExpired(response);
                    if (isExpired)
                        await ReloadWhenExpired(servers, token, serverIndex + 1);
                }
                catch
                {
                    // retry on next server if not expired on this server
                    if (!token.IsCancellationRequested && servers.Count() > serverIndex + 1)
                        await ReloadWhenExpired(servers, token, serverIndex + 1);
                    else
                        // rethrow only when last try failed
                        throw;
                }
            }
        }

        private void LogReload(bool force, string reason)
        {
            this.Log().Info("Reloads resource {0} (force = {1}) because {2}", new object[] { ResourceName, force, reason });
        }
    }
}
