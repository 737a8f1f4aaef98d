/*
 * Builds an RPC call to Studio.getNodeMeta for one node's group, hierarchy and node id, posted to
 * /be/rpc.php, and reads the node's path back from the reply. The body is built once in the
 * constructor, so values the node holds later are not sent.
 */
using System;
using System.Collections.Generic;
using VelreBex.Model;
using VelreBex.Model.Report;
using VelreBex.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelreBex.Request.Report
{
	public class RPCNodePathRequest : IReportRequest<RPCNodePathResponse>, IRequest<RPCNodePathResponse>
	{
		private Node node;
		private Object[] body;

		public RPCNodePathRequest(Node node)
		{
			this.node = node;
			// The outer array wraps a batch of calls; GetRequestBody sends only body[0], the list
			// holding the single call.
			this.body = new object[]
			{
				new object[]
				{
					new object[]{ "Studio", "getNodeMeta", new object[] { "file", this.node.Group, this.node.Hierarchy, this.node.NodeId} }
				}
			};
		}

		public string Method
		{
			get { return "RPCNodePathRequest"; }
		}

		public string Path
		{
			get { return "/be/rpc.php"; }
		}

		public RPCNodePathResponse DynamicDeserialize(String jsonstring)
		{
			// The reply is read as an array whose element [0][1] is taken as the call's result
			// object, from which the "path" string is extracted.
			JToken obj = (JContainer)JsonConvert.DeserializeObject(jsonstring);
			string jsonStringCopy = JsonConvert.SerializeObject(obj[0][1]);
			var objectCopy = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonStringCopy);
			string path = (string)objectCopy["path"];
			// Collapses doubled slashes, e.g. "a//b" becomes "a/b"; Replace makes one pass, so
			// "a///b" becomes "a//b".
			path = path.Replace("//", "/");
			return new RPCNodePathResponse(path);
		}

		public string GetRequestBody()
		{
			return JsonConvert.SerializeObject(body[0]);
		}

		public System.Threading.Tasks.Task ProcessResponse(RPCNodePathResponse response, IServer server)
		{
			return System.Threading.Tasks.Task.CompletedTask;
		}
	}
}
