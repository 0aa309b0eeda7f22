// Stand-in web server for this machine only (the sign-in service, the retailer listing and a file host).
// Start command: dotnet run --project stubs/WebServer -- <dataFolder> [port] [--persist-users]
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace WebServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : ".";
            int port = args.Length > 1 && int.TryParse(args[1], out int p) ? p : 0;
            bool persist = Array.IndexOf(args, "--persist-users") >= 0;

            using (StandInServer server = StandInServer.Start(data, port, persist))
            {
                server.Log = Console.WriteLine;
                Console.WriteLine("Stand-in web server on " + server.BaseUrl + " serving " + server.DataFolder);
                ManualResetEventSlim quit = new ManualResetEventSlim(false);
                // Ctrl+C or SIGTERM stops the server and ends Main normally.
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; quit.Set(); }))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; quit.Set(); }))
                    quit.Wait();
                Console.WriteLine("Stopping.");
            }
            return 0;
        }
    }
}
