// Stand-in for the storage server that can't be had: the console start of Server.
// Usage: StorageServer.exe <port> <dataDir> [longPollSeconds]
using System;
using System.Threading;

namespace StorageServer
{
    /// <summary>
    /// Runs Server on a port and data folder until Ctrl+C; too few arguments or a non-numeric port
    /// return 1.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port))
            {
                Console.WriteLine("Usage: StorageServer <port> <dataDir> [longPollSeconds]");
                return 1;
            }
            var server = new Server(port, args[1]);
            if (args.Length > 2)
                server.LongPollTimeout = TimeSpan.FromSeconds(int.Parse(args[2]));
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            server.Start();
            Console.WriteLine("Storage server listening on " + server.BaseUri + " with data in " + args[1]);
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
