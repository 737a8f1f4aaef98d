/*
 * Describes the retrieveStoredViews call, sending Database, Cube and User, which also decide
 * equality. Unlike the neighbouring requests it defines no cache or resource key and implements
 * only IApiRequest. The response is taken as is, and EmptyResponseFallback is null.
 */
using System.Threading.Tasks;
using Equ;
using VelreBex.Request;
using VelreBex.Server;
using VelreBex.UnifiedView.Model;
using Newtonsoft.Json;

namespace VelreBex.UnifiedView.Request
{
    public class RetrieveStoredViews : MemberwiseEquatable<RetrieveStoredViews>, IApiRequest<StoredViewList>
    {
        public string Method => "retrieveStoredViews";
        

        public string Database { get; set; }
        public string Cube { get; set; }
        public string User { get; set; }


        public Task ProcessResponse(StoredViewList response, IServer server)
        {
            return Task.CompletedTask;
        }

        [JsonIgnore]
        [MemberwiseEqualityIgnore]
        public StoredViewList EmptyResponseFallback { get; } = null;
    }
    }
