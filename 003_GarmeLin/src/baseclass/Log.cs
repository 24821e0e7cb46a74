/*
 * Appends log entries to text files under a per-day folder "log/yyyy-MM-dd" in the application
 * base directory, one file per as_file name.
 */
using System;
using System.IO;

namespace baseclass
{
    public static class Log
    {
        public static bool DebugLog = false;

        public static void WriteTextLog(string as_action, string as_file, string as_msg, int ai_level, bool ab_writehead = true, bool ab_writetime = true)
        {
            // Any failure, from creating the folder to writing the file, is swallowed so logging
            // never throws to the caller.
            try
            {
                string ls_dir = AppDomain.CurrentDomain.BaseDirectory + "log/" + DateTime.Now.ToString("yyyy-MM-dd") + "/";
                Directory.CreateDirectory(ls_dir);
                string ls_text = string.Empty;
                // Header and time lines are optional; the message and the separator line are
                // always written.
                if (ab_writehead) ls_text += "Action :" + as_action + " Level:" + ai_level + "\r\n";
                if (ab_writetime) ls_text += "Time   :" + gydate.of_GetNowStr() + "\r\n";
                File.AppendAllText(ls_dir + as_file + ".txt", ls_text + "Message:" + as_msg + "\r\n-----------------------\r\n");
            }
            catch { }
        }
    }
}
