/*
 * Appends timestamped action and message entries to a per-day text file under a fixed log root,
 * creating the day's folder when needed. The folder is named by the current date as yyyy-MM-dd,
 * and the file by FileName, which defaults to "Log".
 */
using System;
using System.IO;
using System.Text;

namespace erp.print
{
    class Log
    {
        public const string logPath = "/sdcard/erp/stor/log/";

        /// <summary>
        /// 写log文件
        /// </summary>
        /// <param name="strAction"></param>
        /// <param name="strText"></param>
        internal static void Write(string strAction, string strText, string FileName = "Log")
        {
            // Any failure, such as missing storage access or an invalid file name, is swallowed,
            // and that entry is lost. Because of this, logging never interrupts the caller.
            try
            {
                string logFolder = logPath + DateTime.Now.ToString("yyyy-MM-dd") + "/";
                if (!System.IO.Directory.Exists(logFolder))
                {
                    System.IO.Directory.CreateDirectory(logFolder);
                }
                string file = logFolder + FileName + ".txt";
                StringBuilder str = new StringBuilder();
                str.Append("Action :" + strAction);
                // Milliseconds in the time stamp separate several entries written within the same
                // second.
                str.Append("Time   :" + DateTime.Now.ToString("HH:mm:ss.fff") + "\r\n");
                str.Append("Message:" + strText + "\r\n");
                // Each entry ends with a dashed separator line, and WriteLine adds one more line
                // break after it.
                str.Append("-----------------------\r\n");
                StreamWriter sw = null;
                if (!System.IO.File.Exists(file))
                {
                    sw = System.IO.File.CreateText(file);
                }
                else
                {
                    sw = System.IO.File.AppendText(file);
                }
                sw.WriteLine(str.ToString());
                sw.Close();

            }
            catch
            { }

        }
    }
}
