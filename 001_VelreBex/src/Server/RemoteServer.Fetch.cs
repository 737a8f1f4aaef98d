using System;
using System.Threading.Tasks;
using Splat;
using VelreBex.Exception.Session;
using VelreBex.Request;
using VelreBex.Request.Report;

namespace VelreBex.Server
{
    public partial class RemoteServer : IEnableLogger
    {
        /// <summary>
        /// Sends the request through the session handler by its kind, runs its ProcessResponse and
        /// saves a cacheable response to the cache server. A request refused for an invalid session
        /// is sent once more after a new login when <paramref name="reloginOnFailure"/> is set.
        /// </summary>
        private async Task<TResponse> Fetch<TResponse>(IRequest<TResponse> request, bool reloginOnFailure) where TResponse : class, IResponse
        {
            TResponse response;
            try
            {
                response = await this.FetchFromSession(request).ConfigureAwait(false);
            }
            catch (RequestException e) when (reloginOnFailure && e.Reason == RequestException.ErrorReason.InvalidSession)
            {
                this.Log().Info("Session invalid, logging in again before retrying the request.");
                await this.Relogin().ConfigureAwait(false);
                response = await this.FetchFromSession(request).ConfigureAwait(false);
            }

            await request.ProcessResponse(response, this).ConfigureAwait(false);

            if (request is ICacheRequest<TResponse> cacheRequest && this.CacheServer != null)
            {
                try
                {
                    await this.CacheServer.SaveResponse(cacheRequest, response).ConfigureAwait(false);
                }
                catch (System.Exception e)
                {
                    // The server's answer stands even when the cache cannot take it.
                    this.Log().Warn(e, $"Saving {cacheRequest.CacheKey} to the cache failed.");
                }
            }

            return response;
        }

        private Task<TResponse> FetchFromSession<TResponse>(IRequest<TResponse> request) where TResponse : class, IResponse
        {
            switch (request)
            {
                case IApiRequest<TResponse> apiRequest:
                    return this.SessionHandler.Fetch<IApiRequest<TResponse>, TResponse>(this.User, apiRequest);
                case IReportRequest<TResponse> reportRequest:
                    return this.SessionHandler.FetchReportRequest<IReportRequest<TResponse>, TResponse>(this.User, reportRequest);
                case IFileRequest<TResponse> fileRequest:
                    return this.SessionHandler.FetchFile<IFileRequest<TResponse>, TResponse>(this.User, fileRequest);
                case IDownloadRequest<TResponse> downloadRequest:
                    return this.SessionHandler.DownloadFile<IDownloadRequest<TResponse>, TResponse>(this.User, downloadRequest);
                default:
                    throw new NotSupportedException($"Unsupported request type: {request.GetType()}");
            }
        }

        /// <summary>
        /// Requests that fail together share one login: a login still running is awaited instead of
        /// starting another.
        /// </summary>
        private Task Relogin()
        {
            lock (this.reloginOnRequestFailingLock)
            {
                return this.loginTask == null || this.loginTask.IsCompleted ? this.Login() : this.loginTask;
            }
        }
    }
}
