/*
 * Builds an RPC call to Studio.getReferenceNode from an id, posted to /be/rpc.php, and
 * deserializes the call's result into a Node; the response needs no further processing.
 */
using System;
using System.Threading.Tasks;
using VelreBex.Model;
using VelreBex.Model.Report;
using VelreBex.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelreBex.Request.Report
{
    public class RPCReferenceNodeRequest : IReportRequest<Node>, IRequest<Node>
    {
        [JsonIgnore]
        public string Path { get; private set; } = "/be/rpc.php";
        private Object[] body;
        private string id;

        public RPCReferenceNodeRequest(string id)
        {
            this.id = id;
            // The id is split on '-' and its parts become the call's argument list: "a-b-c" is
            // sent as ["a","b","c"], and an id without '-' becomes a one-element list.
            this.body = new object[]
            {
                new object[]
                {
                    new object[]{ "Studio", "getReferenceNode", this.id.Split('-') }
                }
            };
        }

        [JsonIgnore]
        public string Method
        {
            get { return "RPCReferenceNodeRequest"; }
        }

        #region implemented members of IReportRequest<Node>

        public Task ProcessResponse(Node response, IServer server)
        {
            return Task.CompletedTask;
        }

        #endregion

        public string GetRequestBody()
        {
            // Sends only body[0], the batch holding this single call.
            return JsonConvert.SerializeObject(body[0]);
        }

        public Node DynamicDeserialize(String jsonstring)
        {
            try
            {
                // Element [0][1] of the reply array is re-serialized and read as a Node; any
                // failure is rethrown to the caller.
                JToken obj = (JContainer)JsonConvert.DeserializeObject(jsonstring);
                string jsonStringCopy = JsonConvert.SerializeObject(obj[0][1]);
                Node node = JsonConvert.DeserializeObject<Node>(jsonStringCopy);
                return node;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
