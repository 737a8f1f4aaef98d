/*
 * Describes the retrieveFilters call for one dimension of a database, named by Database and the
 * integer DimensionId. Both are sent and both feed the cache key, so db with dimension 5 gives
 * "retrieveFilters-db-5". Equality rests on these two properties. ProcessResponse does no work,
 * and no fallback is set.
 */
using System.Threading.Tasks;
using Equ;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Request
{
    public class RetrieveFilters : MemberwiseEquatable<RetrieveFilters>, IApiRequest<ServerFilterList>, ICacheRequest<ServerFilterList>
    {
        [MemberwiseEqualityIgnore]
        [JsonIgnore]
        public string CacheKey => $"{Method}-{Database}-{DimensionId}";
        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public string ResourceKey => CacheKey;

        public string Database { get; set; }
        public int DimensionId { get; set; }


        public Task ProcessResponse(ServerFilterList response, IServer server)
        {
            return Task.CompletedTask;
        }

        [MemberwiseEqualityIgnore]
        public string Method { get; } = "retrieveFilters";

        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public ServerFilterList EmptyResponseFallback { get; } = null;
    }
}
