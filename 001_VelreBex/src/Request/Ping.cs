using VelreBex.Model;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request
{
	/// <summary>
	/// Simply calls the API without any apparent effect. Useful for checking whether the user's login had been reset.
	/// </summary>
	public class Ping : IApiRequest<EmptyResponse>
	{
		public string Method { get; } = "ping";

		/// <summary>
		/// An empty reply is the expected answer to a ping, so it maps to a non-null EmptyResponse.
		/// </summary>
		[JsonIgnore]
		public EmptyResponse EmptyResponseFallback => new EmptyResponse();

		public System.Threading.Tasks.Task ProcessResponse(EmptyResponse response, IServer server)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}


	}
}
