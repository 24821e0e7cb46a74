/*
 * Formats date-times as 24-hour "yyyy-MM-dd HH:mm:ss" text; of_GetNowStr uses the local time from
 * DateTime.Now.
 */
using System;

namespace baseclass
{
    public static class gydate
    {
        public static string of_GetNowStr()
        {
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        public static string of_GetDateStr(DateTime adt_date)
        {
            return adt_date.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
