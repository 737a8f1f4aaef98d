/*
 * Builds an RPC call to Studio.treeSetGroup with the node's group, posted to /be/rpc.php; the
 * reply body is ignored and an empty response is returned.
 */
using System;
using VelreBex.Model;
using VelreBex.Model.Report;
using VelreBex.Server;
using Newtonsoft.Json;

namespace VelreBex.Request.Report
{
	public class RPCSetGroupRequest : IReportRequest<EmptyResponse>, IRequest<EmptyResponse>
	{
		private Node node;
		private Object[] body;

		public RPCSetGroupRequest(Node node)
		{
			this.node = node;
			// The argument list is built once here, so the group sent is the one the node held at
			// construction.
			this.body = new object[]
			{
				new object[]
				{
					new object[]{ "Studio", "treeSetGroup", new object[] { "file", this.node.Group} }
				}
			};
		}

		public string Method
		{
			get { return "RPCSetGroupRequest"; }
		}

		public string Path
		{
			get { return "/be/rpc.php"; }
		}

        #region implemented implicit members of IReportRequest<EmptyResponse>

        /// <summary>
        /// The reply text is not parsed, so any reply content yields a fresh EmptyResponse.
        /// </summary>
        public EmptyResponse DynamicDeserialize(String jsonstring)
        {
                return new EmptyResponse();
        }

        #endregion


        public string GetRequestBody()
		{
			return JsonConvert.SerializeObject(body[0]);
		}

		public System.Threading.Tasks.Task ProcessResponse(EmptyResponse response, IServer server)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}
	}
}
