/*
 * Requests the SAML logout URL with "retrieveSamlLogoutUrl". An empty reply gives null, and the
 * response needs no processing.
 */
using VelreBex.Model;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	public class RequestSamlLogoutUrl : IApiRequest<SamlLogoutUrl>
	{
		public string Method { get; } = "retrieveSamlLogoutUrl";

		[JsonIgnore]
		public SamlLogoutUrl EmptyResponseFallback { get; } = null;

        public System.Threading.Tasks.Task ProcessResponse(SamlLogoutUrl response, IServer server)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
