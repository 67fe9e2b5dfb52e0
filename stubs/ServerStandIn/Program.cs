// Stand-in for the vendor's server behind Gloab.interfaceurl: command line entry.
using System;
using System.Threading;

namespace ServerStandIn
{
    public static class Program
    {
        /// <summary>
        /// ServerStandIn.exe --port N --packages DIR --uploads DIR
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8090;
            string packages = "packages";
            string uploads = "uploads";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--packages": packages = args[i + 1]; break;
                    case "--uploads": uploads = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: ServerStandIn.exe --port N --packages DIR --uploads DIR");
                        return 2;
                }
            }
            var server = new StandInServer(port, packages, uploads);
            server.Start();
            Console.WriteLine("listening on http://127.0.0.1:{0}/ (packages {1}, uploads {2})", port, server.PackageFolder, server.UploadFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
