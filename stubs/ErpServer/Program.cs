// Stands in for the ERP and portal servers: starts the replacement on 127.0.0.1 (ErpServer <db file> <udp port> <http port>).
namespace ErpServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var server = new Server(args[0], int.Parse(args[1]), int.Parse(args[2]));
            Console.WriteLine($"ErpServer: udp 127.0.0.1:{server.UdpPort} http 127.0.0.1:{server.HttpPort} db {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
