// Stand-in for PUESC's SEAP service (channel WS_PULL) and the BCP gateway, which can't be reached here.
// Usage: PuescServer.exe http://127.0.0.1:8088/ jan:tajne [user:password …]

using System;
using System.Linq;
using System.Threading;

namespace PuescServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PuescServer.exe http://127.0.0.1:8088/ user:password [user:password …]");
                return;
            }

            Server server = new Server(args[0], args.Skip(1));
            server.Start();
            Console.WriteLine("PUESC stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
