// Stand-in for the game's servers: command line entry.
// dotnet run --project stubs/GameServer [-- --socket-port 9933] [--http-port 8080] [--data path/to/data.json]
// Reads the operator's commands on its standard input (Server.Operator.cs) and keeps running when that input ends.
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int socketPort = 9933, httpPort = 8080;
            string dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--socket-port": socketPort = int.Parse(args[i + 1]); break;
                    case "--http-port": httpPort = int.Parse(args[i + 1]); break;
                    case "--data": dataFile = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i] + " (use --socket-port, --http-port, --data)");
                }
            }
            var server = new Server(dataFile);
            server.Start(socketPort, httpPort);
            Console.WriteLine("GameServer: SmartFox socket on 127.0.0.1:{0}, HTTP on http://127.0.0.1:{1}/ (data {2}); Ctrl+C stops", server.SocketPort, server.HttpPort, dataFile);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    server.Operate(line);
            }) { IsBackground = true, Name = "GameServer operator" }.Start();
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
        }
    }
}
