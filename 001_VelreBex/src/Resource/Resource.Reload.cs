using System;
using System.Threading;
using System.Threading.Tasks;
using VelreBex.Request;
using VelreBex.Server;

namespace VelreBex.Resource
{
    public partial class Resource<T>
    {
        /// <summary>
        /// Loads the resource from the given servers: state Loading, then Finished, or Failed with
        /// the exception. A newer reload cancels this one, whose outcome is then dropped. Requests
        /// that expire ask the servers in turn until one answers with a fresh response; others ask
        /// all servers at once.
        /// </summary>
        public async Task Reload(bool force, params IServer[] servers)
        {
            if (!await this.ShouldReload(force).ConfigureAwait(false))
            {
                return;
            }

            var newCancellation = new CancellationTokenSource();
            Interlocked.Exchange(ref this.cancellation, newCancellation)?.Cancel();
            var token = newCancellation.Token;

            lock (this.contentStateLock)
            {
                this.ContentState = this.ContentState.SetState(State.Loading);
            }

            var task = this.Request is IExpiringRequest<T>
                ? this.ReloadWhenExpired(servers, token)
                : this.ReloadFromAllServers(servers, token);
            this.reloadTask = task;

            System.Exception failure = null;
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (System.Exception e)
            {
                failure = e;
                // A fetch that failed inside a continuation arrives wrapped.
                while (failure is AggregateException && failure.InnerException != null)
                {
                    failure = failure.InnerException;
                }
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            lock (this.contentStateLock)
            {
                var newState = this.ContentState.SetState(failure == null ? State.Finished : State.Failed);
                newState.Exception = failure;
                this.ContentState = newState;
            }
        }
    }
}
