/*
 * Handles the library's HTTP requests without any network. SendAsync takes the request's "Method"
 * field and its X-JDX-Token header and returns whatever the constructor's reply function makes of
 * them. Data builds a successful reply by wrapping a JSON fragment in the Meta/Data envelope.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Tests.Core
{
    /// <summary>
    /// Answers the library's HTTP calls in-process: the reply for a call is chosen by its "Method"
    /// and the session token it carries.
    /// </summary>
    internal sealed class FakeBackend : HttpMessageHandler
    {
        private readonly Func<string, string, HttpResponseMessage> reply;

        public FakeBackend(Func<string, string, HttpResponseMessage> reply)
        {
            this.reply = reply;
        }

        /// <summary>
        /// The fragment is spliced in as is, so it must be valid JSON itself: "[]" gives a body
        /// ending in "Data":[]}.
        /// </summary>
        public static HttpResponseMessage Data(string json) => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(@"{""Meta"":{""Code"":200,""Message"":""success.""},""Data"":" + json + "}")
        };

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var body = request.Content == null ? null : await request.Content.ReadAsStringAsync();
            // A request without content gets a null method. A JSON object with no Method field
            // also gives null, because a missing token casts to a null string.
            var method = body == null ? null : (string)JObject.Parse(body)["Method"];
            // Several header values are joined with commas into one string; a request with no such
            // header gives null.
            var token = request.Headers.TryGetValues("X-JDX-Token", out var values) ? string.Join(",", values) : null;
            return this.reply(method, token);
        }
    }
}
