/*
 * Finds a local port that no TCP listener, UDP listener or active TCP connection is using. It
 * gathers every such port into one list and draws random candidates until one is not in it.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace UdpTools
{
    public class GetPort
    {
        /// <summary>
        /// 获取操作系统已用的端口号
        /// </summary>
        /// <returns></returns>
        public static IList PortIsUsed()
        {
            //获取本地计算机的网络连接和通信统计数据的信息
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            //返回本地计算机上的Internet协议版本4(IPV4批) 传输控制协议(TCP)监听器的信息。
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();

            //返回本地计算机上的Internet协议版本4(IPV4) 用户数据报协议(UDP)监听器的信息。
            IPEndPoint[] ipsUDP = ipGlobalProperties.GetActiveUdpListeners();

            //返回本地计算机上的活动TCP连接的信息。
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();

            // Ports from all three sources go into one list, so a port can appear more than once;
            // that only matters for the membership test below.
            IList allPorts = new ArrayList();
            foreach (IPEndPoint ep in ipsTCP) allPorts.Add(ep.Port);
            foreach (IPEndPoint ep in ipsUDP) allPorts.Add(ep.Port);
            foreach (TcpConnectionInformation conn in tcpConnInfoArray) allPorts.Add(conn.LocalEndPoint.Port);

            return allPorts;
        }

        public static int GetRandomPort()
        {
            IList portUsed = PortIsUsed();

            int RandomPort = 0;
            bool isContinue = true;
            Random rand = new Random(unchecked((int)DateTime.Now.Ticks));

            while (isContinue)
            {
                // Next's upper bound is exclusive, so candidates run from 1024 to 65534; the loop
                // repeats until a candidate is absent from the snapshot taken above.
                RandomPort = rand.Next(1024, 65535);
                isContinue = portUsed.Contains(RandomPort);
            }
            return RandomPort;
        }
    }
}
