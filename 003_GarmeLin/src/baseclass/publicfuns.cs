/*
 * Static helpers that convert between a bool and fixed string codes, plus a wrapper that writes a
 * combined SQL and message entry through Log.WriteTextLog.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace baseclass
{
    public static class publicfuns
    {
        public static string of_BoolToChar(bool lb_bool)
        {
            bool flag = lb_bool;
            if (flag)
            {
                return p.a(-2072454847);
            }
            return p.a(-2072455060);
        }

        /// <summary>
        /// Returns true when the trimmed, upper-cased input equals the code of_BoolToChar gives for
        /// true or one other fixed value; anything else is false, and null throws at Trim.
        /// </summary>
        public static bool of_CharToBool(string as_char)
        {
            as_char = as_char.Trim();
            as_char = as_char.ToUpper();
            if ((as_char == p.a(-2072454847)) || (as_char == p.a(-2072453891)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins Sql and strMessage with a fixed separator and passes them on with the fixed
        /// arguments 3, true, true.
        /// </summary>
        public static void WriteTextLog(string action, string as_file, string Sql, string strMessage, bool ab_writehead = true)
        {
            Log.WriteTextLog(action, as_file, Sql + p.a(-2072458983) + strMessage, 3, true, true);
        }
    }
}
