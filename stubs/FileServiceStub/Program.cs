// Stand-in for the file-hosting service, used for local runs and tests (not the real service).
// Usage: FileServiceStub.exe <port> <dataFolder> <login:password:credit> [more accounts]
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace FileServiceStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out int port))
            {
                Console.Error.WriteLine("Usage: FileServiceStub.exe <port> <dataFolder> <login:password:credit> [more accounts]");
                return 2;
            }
            Account[] accounts;
            try { accounts = args.Skip(2).Select(Account.Parse).ToArray(); }
            catch (FormatException e) { Console.Error.WriteLine(e.Message); return 2; }
            var service = new FileService(port, args[1], accounts) { Log = Console.Out };
            service.Start();
            Console.WriteLine(service.BaseUrl);
            Console.Out.Flush();
            // Runs until Enter, or until killed when there is no standard input.
            if (Console.In.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            service.Stop();
            return 0;
        }
    }
}
