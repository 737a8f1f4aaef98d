using System;
using System.Net;
using Newtonsoft.Json;
using VelreBex.Request;

namespace VelreBex.Model
{
    /// <summary>
    /// <c>Be</c> has a "meta"-header in all JSON replies, this class wraps it
    /// in a serializable form.
    /// </summary>
    public class Meta
    {
        /// <summary>
        /// The HTTP response status code.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public HttpStatusCode Code { get; private set; }

        /// <summary>
        /// A message corresponding with the HTTP response code.
        /// <see cref="https://developer.mozilla.org/de/docs/Web/HTTP/Status"/>
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public String Message { get; private set; }
    }

    /// <summary>
    /// A class representing the server response
    /// </summary>
    public class ServerResponse<TResponse> where TResponse : class
    {
        /// <summary>
        /// The Meta object described above.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Meta Meta { get; private set; }

        /// <summary>
        /// Data returned by the respective request.
        /// </summary>
        /// <remarks>
        /// Since some responses (i.e. <see cref="Request.RetrieveDateRequest"/>)
        /// return plain strings and other return
        /// </remarks>
        [JsonProperty]
        public TResponse Data { get; private set; }
    }

    /// <summary>
    /// Contains information of the report's hierarchy
    /// </summary>
    public class ReportHierarchy
    {
        /// <summary>
        /// Id and name are required, so a reply missing either fails to deserialize.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public String Id { get; private set; }

        [JsonProperty(Required = Required.Always)]
        public String Name { get; private set; }
    }

    /// <summary>
    /// Contains information of the report
    /// </summary>
    public class ReportGroup
    {
        /// <summary>
        /// All three members are required; a group missing its hierarchy list fails to deserialize.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public String Id { get; private set; }

        [JsonProperty(Required = Required.Always)]
        public String Name { get; private set; }

        [JsonProperty(Required = Required.Always)]
        public System.Collections.Generic.List<ReportHierarchy> Hierarchies { get; private set; }
    }

    /// <summary>
    /// Response with the URL for the User to go to in order to log in.
    /// </summary>
    public class SamlAuthUrl : IResponse
    {
        /// <summary>
        /// Required, so a reply without the login URL fails to deserialize.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public String IdpUrl { get; private set; }

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Response with the URL for the User to log out.
    /// </summary>
    public class SamlLogoutUrl : IResponse
    {
        /// <summary>
        /// Required, so a reply without the logout URL fails to deserialize.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public String LogoutUrl { get; private set; }

        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }

}
