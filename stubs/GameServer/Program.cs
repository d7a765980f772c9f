// Stand-in for the game's servers: the console entry (dotnet run -- --http 8800 --socket 8801 [--computer-after 5]).
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int http = 8800, socket = 8801;
            float computerAfter = 5f;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--http": http = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--socket": socket = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--computer-after": computerAfter = float.Parse(value, CultureInfo.InvariantCulture); break;
                    default:
                        Console.Error.WriteLine("usage: GameServer --http 8800 --socket 8801 [--computer-after 5]");
                        return 2;
                }
            }
            Server server = ServerHost.Start(http, socket, computerAfter);
            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
            quit.Wait();
            server.Stop();
            return 0;
        }
    }
}
