using VelreBex.Helper;
using VelreBex.Model;
using VelreBex.Request;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelreBex.Server.Session
{
    /// <summary>
    /// The current running ZalvonixSheets Session
    /// </summary>
    public class OnlineSession : IOnlineSession, IResponse
    {
        /// <summary>
        /// Parameterless so JSON deserialization can build it and fill the private setters.
        /// </summary>
        public OnlineSession()
        { }

        /// <summary>
        /// The current InstanceToken as Cache identifier
        /// </summary>
        [JsonIgnore]
        public string InstanceToken { get; internal set; }

        /// <summary>
        /// The current Session Token
        /// </summary>
        [JsonProperty]
        public string Token { get; internal set; }

        /// <summary>
        /// The current RootId of the Olap Server
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string RootId { get; private set; }

        /// <summary>
        /// The major version of the Olap Server
        /// </summary>
        [JsonProperty("major_version", Required = Required.Always)]
        [JsonConverter(typeof(StringIntConverter))]
        public int MajorVersion { get; private set; }

        /// <summary>
        /// the minor version of the Olap Server
        /// </summary>
        [JsonProperty("minor_version", Required = Required.Always)]
        [JsonConverter(typeof(StringIntConverter))]
        public int MinorVersion { get; private set; }

        /// <summary>
        /// the revision number of the Olap Server
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Revision { get; private set; }

        /// <summary>
        /// the major version of the WebService
        /// </summary>
        [JsonProperty("webMajorVersion", Required = Required.Default)]
        [JsonConverter(typeof(StringIntConverter))]
        public int WebMajorVersion { get; private set; }

        /// <summary>
        /// the minor version of the WebService
        /// </summary>
        [JsonProperty("webMinorVersion", Required = Required.Default)]
        [JsonConverter(typeof(StringIntConverter))]
        public int WebMinorVersion { get; private set; }

        /// <summary>
        /// the WebService revision 
        /// </summary>
        [JsonProperty("webRevision", Required = Required.Default)]
        public string WebRevision { get; private set; }

        /// <summary>
        /// Not serialized and never set here, so it stays null unless assigned elsewhere in this
        /// class.
        /// </summary>
        [JsonIgnore]
        public RootId RootIdObject { get; private set; }

        /// <summary>
        /// The groups of <see cref="Report"/> provided by the server.
        /// </summary>
        [JsonProperty]
        public IList<ReportGroup> ReportGroups { get; private set; }

        /// <summary>
        /// the minimum version of the iOS App on the Zalvonix Store
        /// </summary>
        /// <value>The minimum version ios.</value>
        [JsonProperty]
        public int MinVersioniOS { get; private set; }

        /// <summary>
        /// the minimum version of the Android App on the Zalvonix Store
        /// </summary>
        /// <value>The minimum version android.</value>
        [JsonProperty]
        public int MinVersionAndroid { get; private set; }

        /// <summary>
        /// Built anew on each read from the server's major, minor and revision, so it always
        /// matches them.
        /// </summary>
        [JsonIgnore]
        public Model.Version Version => new Model.Version(MajorVersion, MinorVersion, Revision);

        /// <summary>
        /// Set to the time of construction, also when deserialized, and not persisted because it is
        /// ignored by JSON.
        /// </summary>
        [JsonIgnore]
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;
    }
}
