/*
 * Describes the retrieveCubes call for a single database. Only Database is sent, and the cache key
 * joins the method name to it with a hyphen, so db gives "retrieveCubes-db". Every other member is
 * excluded from equality, leaving Database. ProcessResponse does nothing, and no fallback is set.
 */
using System.Threading.Tasks;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using Newtonsoft.Json;
using Equ;

namespace VelreBex.UnifiedView.Request
{
 public class RetrieveCubes : MemberwiseEquatable<RetrieveCubes>,IApiRequest<CubeList>, ICacheRequest<CubeList>
    {
        [MemberwiseEqualityIgnore]
        [JsonIgnore]
        public string CacheKey => Method + "-" + Database;
        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public string ResourceKey => CacheKey;

        public string Database { get; set; }

        public Task ProcessResponse(CubeList response, IServer server)
        {
            return Task.CompletedTask;
        }
        [MemberwiseEqualityIgnore]
        public string Method { get; } = "retrieveCubes";

        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public CubeList EmptyResponseFallback { get; } = null;
    }
}
