/*
 * Builds the configuration file path by appending FILE_MCONFIG to the application base directory.
 */
using System;

namespace baseclass
{
    public static class INIfiles
    {
       
        public static string ConfigFile
        {
            get
            {
               return (AppDomain.CurrentDomain.BaseDirectory + Pre_Str.FILE_MCONFIG);
            }
        }
    }
   
}
