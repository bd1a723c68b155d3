// Stand-in for the game server and the PCubed backend: dotnet run --project stubs/GameServer [port]
// serves on 127.0.0.1 (default port 8470) until it is stopped. A line "message <pcubed id> <json>" on
// its standard input holds a backend message for that player.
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
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(' ', 3);
                    if (words.Length == 3 && words[0] == "message")
                    {
                        server.AddMessage(long.Parse(words[1]), words[2]);
                    }
                }
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
