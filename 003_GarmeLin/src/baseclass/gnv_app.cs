/*
 * Holds process-wide application settings and state as static fields that every caller shares.
 */
using System;
using System.Data;
namespace baseclass
{
    public static class gnv_app
    {
        public static DataTable MyUser = new DataTable();   
        public static DataTable ErpServerInfo = new DataTable();
        public static string DbAccount ;
        public static string DbName;
        public static string ERPserverIpPort;
        public static string LoginDB = "LoginDB";
        public static string AppType = "client";
        public static bool Debug = false;
        public static string ErrStr = string.Empty;
        private static string IMServerIp = "IMServerIp";
        private static string IMServerPort = "IMServerPort";
        public static bool ib_debug = false;
        public static bool ib_debugmyset = false;
        public static bool LoginByWindowDesktop = false;
        public static string ProjectName = string.Empty;
        public static bool isbatch = false;
        public static bool isBatchLocation = false;
        public static DataTable MySysSetTable = new DataTable();
        public static string AppName = string.Empty;
        /// <summary>
        /// Builds the schema of MySysSetTable once, before its first use: four string columns plus
        /// the DateTime column dt_dt. The primary key on project and name means a second row with
        /// the same pair is rejected with a ConstraintException, and rows can be looked up with
        /// Rows.Find on those two values.
        /// </summary>
        static gnv_app()
        {
            MySysSetTable.Columns.Add("project");
            MySysSetTable.Columns.Add("name");
            MySysSetTable.Columns.Add("kvalue");
            MySysSetTable.Columns.Add("memo");
            MySysSetTable.Columns.Add("dt_dt", typeof(DateTime));
            DataColumn[] column = new DataColumn[2];
            column[0] = MySysSetTable.Columns["project"];
            column[1] = MySysSetTable.Columns["name"];
            MySysSetTable.PrimaryKey = column;
        }


    }
}
