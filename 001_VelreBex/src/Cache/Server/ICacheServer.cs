/*
 * Server that also caches: it exposes its cache handler, saves responses for cache requests,
 * clears storage and has a FailOnNotFound switch.
 */
using System.Threading.Tasks;
using VelreBex.Cache.Handler;
using VelreBex.Request;
using VelreBex.Server;

namespace VelreBex.Cache.Server
{
    public interface ICacheServer : IServer
    {
        bool FailOnNotFound { get; set; }

        ICacheHandler CacheHandler { get; }

        Task SaveResponse<TResponse>(ICacheRequest<TResponse> request, TResponse response) where TResponse : class, IResponse;

        Task ClearCache();
    }
}
