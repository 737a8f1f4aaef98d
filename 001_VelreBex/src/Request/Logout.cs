/*
 * Builds the "logout" request, which sends only its method name and expects an EmptyResponse.
 */
using VelreBex.Model;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	/// <summary>
	/// Invalidates the sessions's user's session.
	/// </summary>
	public class Logout : IApiRequest<EmptyResponse>
	{
		public string Method { get; } = "logout";

		[JsonIgnore]
		public EmptyResponse EmptyResponseFallback => new EmptyResponse();

		public System.Threading.Tasks.Task ProcessResponse(EmptyResponse response, IServer server)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}


	}
}
