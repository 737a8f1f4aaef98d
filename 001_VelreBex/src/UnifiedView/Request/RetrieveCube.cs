/*
 * Describes the retrieveCube call for one cube. Database and Cube are sent and also form the cache
 * key, so Database db and Cube c give "retrieveCube-db-c". Equality rests on these two properties.
 * The response is accepted without further processing, and EmptyResponseFallback stays null.
 */
using System.Threading.Tasks;
using Equ;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Request
{
    public class RetrieveCube : MemberwiseEquatable<RetrieveCube>, IApiRequest<DimensionList>, ICacheRequest<DimensionList>
    {
        [MemberwiseEqualityIgnore]
        [JsonIgnore]
        public string CacheKey => Method + "-" + Database + "-" + Cube;
        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public string ResourceKey => CacheKey;

        public string Database { get; set; }
        public string Cube { get; set; }

        public Task ProcessResponse(DimensionList response, IServer server)
        {
            return Task.CompletedTask;
        }
        [MemberwiseEqualityIgnore]
        public string Method { get; } = "retrieveCube";

        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public DimensionList EmptyResponseFallback { get; } = null;
    }
}
