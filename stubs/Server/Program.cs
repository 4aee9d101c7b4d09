// Stand-in for the vendor's BellaTro server: runs it on 127.0.0.1 until Enter or Ctrl+C.
using System;
using System.Threading;

namespace BellaTro.Server
{
    public static class Program
    {
        /// <summary>BellaTro.Server.exe --accounts accounts.txt [--port 8080]</summary>
        public static void Main(string[] args)
        {
            string accounts = null;
            int port = 8080;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--accounts") accounts = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            if (accounts == null)
            {
                Console.Error.WriteLine("usage: BellaTro.Server.exe --accounts FILE [--port PORT]");
                Environment.Exit(2);
            }
            using (var server = new BellaTroServer(Accounts.Load(accounts), port))
            {
                server.Start();
                Console.WriteLine("BellaTro server stand-in listening on " + server.Url);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
            }
        }
    }
}
