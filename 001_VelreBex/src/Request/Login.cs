/*
 * Builds the "login" API request, which carries a username and password or a SAML response
 * together with the client's major, minor and revision numbers. It expects an OnlineSession in
 * reply and does no further processing of it.
 */
using System;
using VelreBex.Helper;
using VelreBex.Server;
using VelreBex.Server.Session;
using Newtonsoft.Json;
using Splat;

namespace VelreBex.Request
{
	/// <summary>
	/// Login with the user's username and password.
	/// </summary>
	public class Login : IApiRequest<OnlineSession>
	{
		public Uri Url { get; set; }

		public string Method { get; } = "login";

		public string Username { get; set; }

		public string Password { get; set; }

		public string SamlResponse { get; set; }

        [JsonProperty("major_version")]
        public int MajorVersion { get; set; } = Locator.Current.GetService<IVersionService>()?.MajorVersion ?? 0;

        [JsonProperty("minor_version")]
        public int MinorVersion { get; set; } = Locator.Current.GetService<IVersionService>()?.MinorVersion ?? 0;

        public int Revision { get; set; } = Locator.Current.GetService<IVersionService>()?.Revision ?? 0;

        [JsonIgnore]
        public OnlineSession EmptyResponseFallback { get; } = null;

		public System.Threading.Tasks.Task ProcessResponse(OnlineSession response, IServer server)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}

		

	}
}
