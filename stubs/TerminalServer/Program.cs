/*
 * Stand-in for the terminal server (see Server.cs): the console program.
 * Usage: TerminalServer.exe <port> [commands file] [state file]
 * (under Mono: mono TerminalServer.exe ...). It serves until Enter is pressed or the input ends.
 */
using System;

namespace TerminalServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: TerminalServer <port> [commands file] [state file]");
                return 1;
            }
            var server = new Server(args.Length > 2 ? ServerState.Load(args[2]) : null, args.Length > 1 ? args[1] : null) { Print = true };
            server.Start(port);
            Console.WriteLine("Terminal server stand-in at {0} (UpdatesService, PaymentsService, EventsService, TerminalService)", server.BaseAddress);
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}
