// Replacement of the remote reporting/OLAP server: command-line start.
// dotnet run --project stubs/Server -- --port 5080 [--saml-port 5081] [--data ServerData.json]
using System;
using System.Threading;

namespace Stubs.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            int samlPort = 0;
            string dataFile = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--saml-port":
                        samlPort = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        dataFile = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("usage: Server --port N [--saml-port M] [--data file]");
                        return 1;
                }
            }

            using (var server = new ReplacementServer(dataFile))
            {
                server.Start(port, samlPort);
                Console.WriteLine($"Replacement server at {server.Url} (SAML identity provider on port {server.SamlPort}); Ctrl+C stops it.");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
            return 0;
        }
    }
}
