/*
 * Describes the parameterless retrieveDatabases call. Its CacheKey and ResourceKey are just the
 * method name, so all instances share one key. The type implements IApiRequest only, not
 * ICacheRequest. The response is taken as is, and EmptyResponseFallback is null.
 */
using System.Threading.Tasks;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using Newtonsoft.Json;
using Equ;

namespace VelreBex.UnifiedView.Request
{
    public class RetrieveDatabases: MemberwiseEquatable<RetrieveDatabases>, IApiRequest<DatabaseList>
    {
        [MemberwiseEqualityIgnore]
        [JsonIgnore]
        public string CacheKey => Method ;
        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public string ResourceKey => CacheKey;

        public Task ProcessResponse(DatabaseList response, IServer server)
        {
            return Task.CompletedTask;
        }
        [MemberwiseEqualityIgnore]
        public string Method { get; } = "retrieveDatabases";

        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public DatabaseList EmptyResponseFallback { get; } = null;
    }
}
