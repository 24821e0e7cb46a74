// Stands in for the ERP and portal servers: starts the replacement on 127.0.0.1 (ErpServer <db file> <udp port> <http port> [more .sql files]).
using Microsoft.Extensions.Hosting;

namespace ErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new Server(args[0], int.Parse(args[1]), int.Parse(args[2]));
            foreach (string sqlFile in args.Skip(3)) server.Exec(File.ReadAllText(sqlFile));
            Console.WriteLine($"ErpServer: udp 127.0.0.1:{server.UdpPort} http 127.0.0.1:{server.HttpPort} db {args[0]}");
            server.Web.WaitForShutdown();
        }
    }
}
