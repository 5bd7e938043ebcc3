// Stand-in ACD/XMPP and portal server, run from the command line:
//   mono AcdServer.exe [--port 5222] [--http-port 8090] [--cmp-port 8091] [--data DIR]
// Port 0 picks a free port. Commands (see Server.Usage) are read from standard input, one per line.
using System;
using System.Threading;

namespace AcdServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int xmpp = 5222, http = 8090, cmp = 8091;
            string data = Server.DefaultDataDir;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": xmpp = int.Parse(args[i + 1]); break;
                    case "--http-port": http = int.Parse(args[i + 1]); break;
                    case "--cmp-port": cmp = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return;
                }
            }
            var server = new Server(data, xmpp, http, cmp);
            server.Start();
            Console.WriteLine($"ACD {server.AcdJid} xmpp 127.0.0.1:{server.XmppPort} portal http://127.0.0.1:{server.HttpPort}/ management http://127.0.0.1:{server.CmpPort}/");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine(server.Command(line));
            }
            if (line == null) Thread.Sleep(Timeout.Infinite);
            server.Stop();
        }
    }
}
