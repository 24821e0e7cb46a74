/*
 * Keeps process-wide connection settings in static fields: a host-to-port table plus the chosen
 * server, port, company and login values.
 */
using System.Collections.Generic;

namespace erp.print
{
    class ErpEntity
    {
        public static Dictionary<string, ushort> ErpServerList;

        public static string ServerName;
        public static ushort ServerPort;


        public static string ComName;
        public static string ErpName;
        public static string UserName;
        public static string PassWord;

        static ErpEntity()
        {
            // Filled once before first use, with one host on port 8885.
            ErpServerList = new Dictionary<string, ushort>
            {
                { "erp-server.example", 8885 },
            };
        }
    }
}
