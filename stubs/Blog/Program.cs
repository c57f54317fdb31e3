// Stands in for a WordPress / MetaWeblog blog: starts BlogServer from the command line (--port N --user U --password P).
using System;
using System.Threading;

namespace Blog
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8089;
            string user = "user", password = "password";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--user": user = args[i + 1]; break;
                    case "--password": password = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: Blog [--port N] [--user U] [--password P]");
                        return 2;
                }
            }
            BlogServer server = new BlogServer(user, password);
            server.Start(port);
            Console.WriteLine("listening on " + server.XmlRpcUrl + " (an account's Url: " + server.BaseUrl.TrimEnd('/') + ")");
            // Runs until the process is stopped (Ctrl+C or a signal).
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
