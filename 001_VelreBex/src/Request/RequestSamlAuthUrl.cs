/*
 * Requests the SAML login URL with "retrieveSamlAuthUrl". An empty reply gives null, and the
 * response needs no processing.
 */
using VelreBex.Model;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	public class RequestSamlAuthUrl : IApiRequest<SamlAuthUrl>
	{
		public string Method { get; } = "retrieveSamlAuthUrl";

		[JsonIgnore]
		public SamlAuthUrl EmptyResponseFallback { get; } = null;

        public System.Threading.Tasks.Task ProcessResponse(SamlAuthUrl response, IServer server)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
