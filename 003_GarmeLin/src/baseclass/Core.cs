/*
 * Gives a machine identifier: the bare machine name, or a 16-character MD5 digest of the machine
 * name joined with the user name.
 */
using System;

namespace baseclass
{
    public static class Core
    {
        public static string GetMachID()
        {
            return Environment.MachineName;
        }

        public static string of_GetClientNo()
        {
            return DES.Md5_16(Environment.MachineName + Environment.UserName);
        }
    }
}
