// Stand-in for the game server and the PCubed backend: dotnet run --project stubs/GameServer [port]
// serves on 127.0.0.1 (default port 8470) until it is stopped.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : Server.DefaultPort;
            using (var server = new Server(port))
            {
                server.Start();
                Console.WriteLine("Game server stand-in on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
