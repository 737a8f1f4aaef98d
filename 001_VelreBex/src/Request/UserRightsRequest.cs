using Newtonsoft.Json;
using System.Threading.Tasks;
using VelreBex.Model;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.Cache.Server;

namespace VelreBex.Request
{
    /// <summary>
    /// Fetches the current user's rights; one cache entry is shared for all calls, keyed by the
    /// method name.
    /// </summary>
    public class UserRightsRequest : IApiRequest<UserRights>, IRequest<UserRights>, ICacheRequest<UserRights>
    {
        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>The method.</value>
        public string Method { get; } = "retrieveUserRights";

        /// <summary>
        /// Gets an empty response used as faillback when response is empty because of error.
        /// </summary>
        /// <returns>The empty response fallback.</returns>
        [JsonIgnore]
        public UserRights EmptyResponseFallback { get; } = null;

        /// <summary>
        /// The key holds no user or server part, so every call reads and writes the same entry.
        /// </summary>
        public string CacheKey { get => Method; }

        public string ResourceKey { get => this.CacheKey; }

        /// <summary>
        /// Nothing is done with the rights after they arrive.
        /// </summary>
        public Task ProcessResponse(UserRights response, IServer server)
        {
            return Task.CompletedTask;
        }
    }
}
