/*
 * Holds the list of server addresses, filled once from the configuration file in the static
 * constructor; GetServerIP returns an entry by index.
 */
using System.Collections.Generic;
namespace baseclass
{
    //--通讯网址类
    public static class IPSet
    {
        //--默认国内
        public static int IndexSelect = -1;
        public static List<string> ServerList;
        static IPSet()
        {
            ServerList = new List<string>();
            initlist();
        }
        /// <summary>
        /// An address without ".com" gets DEFAULT_WEBPAGE appended; any address containing ".com"
        /// is returned unchanged.
        /// </summary>
        public static string vf_Add36(string as_web)
        {
            if (as_web.IndexOf(".com") < 0)
            {
                as_web += Pre_Str.DEFAULT_WEBPAGE;
            }
            return as_web;

        }
        /// <summary>
        /// A negative or too-large index falls back to the first server instead of throwing.
        /// </summary>
        public static string GetServerIP(int ai_Add = 0)
        {
            if (ai_Add >= ServerList.Count)
            {
                ai_Add = 0;
            }

            if (ai_Add < 0)
            {
                ai_Add = 0;
            }
            return vf_Add36(ServerList[ai_Add]);


        }
        private static void initlist()
        {
            // Five entries are read from the SER_NAME section in fixed order, each with a built-in
            // default, and that order defines the index GetServerIP uses.
            ServerList.Clear();
            //--使用顺序
            ServerList.Add(vf_Add36(
                   inifile.GetStringValue(INIfiles.ConfigFile, Pre_Str.SER_NAME, Pre_Str.SER_CHINA,
                     Pre_Str.SER_HSERVER01)));
            ServerList.Add(vf_Add36(
                  inifile.GetStringValue(INIfiles.ConfigFile, Pre_Str.SER_NAME, Pre_Str.SER_CHINAT,
                      Pre_Str.SER_HSERVER01S)));
            ServerList.Add(vf_Add36(
                  inifile.GetStringValue(INIfiles.ConfigFile, Pre_Str.SER_NAME, Pre_Str.SER_USA,
                    Pre_Str.SER_HSERVER02)));
            ServerList.Add(vf_Add36(
                  inifile.GetStringValue(INIfiles.ConfigFile, Pre_Str.SER_NAME, Pre_Str.SER_KOREA,
                     Pre_Str.SER_HSERVER03)));
            ServerList.Add(vf_Add36(
                  inifile.GetStringValue(INIfiles.ConfigFile, Pre_Str.SER_NAME,
                    Pre_Str.SER_ASIA, Pre_Str.SER_HSERVER04)));


        }


        public delegate void delegate_ConnectInfo(string as_Hint);



    }

}
