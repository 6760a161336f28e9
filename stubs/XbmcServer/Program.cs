// Stand-in for XBMC (Xbox Media Center): dotnet run -- --port 8089 --library library.json [--user U --password P]
using System;
using System.Threading;

namespace XbmcStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string library = "library.json", user = null, password = null;
            var port = 8089;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--library":
                        library = args[i + 1];
                        break;
                    case "--user":
                        user = args[i + 1];
                        break;
                    case "--password":
                        password = args[i + 1];
                        break;
                }
            }
            var server = new XbmcServer(library, user, password);
            server.Start(port);
            Console.WriteLine("XBMC stand-in listening on http://127.0.0.1:{0}/", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
