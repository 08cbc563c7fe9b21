// Stand-in for the program's own web server: the console program that serves it on loopback until Ctrl+C.
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        private const string Usage = "usage: dotnet run --project stubs/Server -- [--urls http://127.0.0.1:PORT/]";

        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:5080/";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    url = args[++i];
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            using var server = new AppServer(url, Console.Out);
            server.Start();
            Console.Out.WriteLine("[server] listening on " + server.Address);
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            return 0;
        }
    }
}
