/*
 * Holds the node path extracted from a getNodeMeta reply, stamped with its UTC creation time.
 */
using System;
using VelreBex.Model;
using Newtonsoft.Json;

namespace VelreBex.Request.Report
{
    public class RPCNodePathResponse : IResponse
    {
        public DateTime StoredTimestamp { get; set; } = DateTime.UtcNow;

        public RPCNodePathResponse(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

    }
}
