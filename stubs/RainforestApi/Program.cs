// Stand-in for the Rainforest QA HTTP API (not the real service): console entry point that serves
// a seed file on a loopback port until Enter is pressed.
using System;
using System.IO;
using System.Threading;

namespace RainforestApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string seedFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rainforest.json");
            int port = 8089;
            if (args.Length > 1 && !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: RainforestApi.exe [seed.json] [port]");
                return 2;
            }
            using (var server = new RainforestApiServer(seedFile, port))
            {
                Console.WriteLine(server.BaseAddress);
                Console.WriteLine("press Enter to stop");
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
