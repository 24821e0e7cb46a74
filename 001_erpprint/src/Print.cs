/*
 * Parses a layout-description text made of nested parenthesised nodes such as text(...),
 * column(...), compute(...) and a table(...) block, turning each node's key=value pairs into a
 * Hashtable keyed by its x/y position and sorted by row, then column. After parsing, PrintDw
 * starts a background reader on the shared networkStream and writes a fixed series of
 * label-printer command lines to it. The stream must already be assigned and open before PrintDw
 * or SendCommand is called, and Close releases it. All state is static, so every caller shares one
 * stream and one reply buffer.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Point = System.Drawing.Point;
using Java.Lang;
using erp;
using System.Linq;
using System.Data;

namespace erp.print
{
    class Print
    {
        /// <summary>
        /// Shared by the sending methods and the Connect reader thread. Close is the method here
        /// that sets it back to null, which also ends the Connect loop.
        /// </summary>
        public static System.IO.Stream networkStream;
        /// <summary>
        /// Holds only the most recent decoded reply from the printer, because each read overwrites
        /// it.
        /// </summary>
        static string CommandText = string.Empty;
        /// <summary>
        /// Receive buffer of 1024 bytes, so a longer reply arrives over several reads, and each
        /// read replaces CommandText.
        /// </summary>
        static byte[] BufferData = new byte[1024];


        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="OutString"></param>
        /// <param name="r"></param>
        /// <param name="list"></param>
        private static void MatchString(string OutString, Regex r, List<string> list)
        {

            // The regex matches only outermost balanced groups that do not overlap, so nested
            // nodes are not found here unless the caller passes the inner text again.
            MatchCollection m = r.Matches(OutString);
            foreach (Match mt in m)
            {
                if (mt.Success)
                {
                    if (list == null)
                    {
                        list = new List<string>();
                    }

                    // Tag name lookup, for example "a\r\nfoo(bar)" with the match at index 6:
                    // before is "a\r\nfoo", the last CRLF is at 1 and there is no "(", so tag is
                    // 1. The substring "\r\nfoo" is then cut after its CRLF, giving "foo", and
                    // "foo(bar)" is added.
                    int i = mt.Index; //括号的位置

                    string before = OutString.Substring(0, i);

                    int t = before.LastIndexOf("\r\n");//换行位置
                    int left = before.LastIndexOf("(");//括号位置
                    // A value of 99999 marks "not found" so that the smaller real position wins
                    // the comparison. If neither a CRLF nor a "(" is found, the name starts at
                    // index 0.
                    t = (t == -1) ? 99999 : t;
                    left = (left == -1) ? 99999 : left;
                    int tag = t;
                    if (t > left)
                    {
                        tag = left;
                    }
                    if (tag == 99999)
                    {
                        tag = 0;
                    }
                    string tagType = OutString.Substring(tag, i - tag);
                    if (tagType.IndexOf("\r\n") != -1)
                    {
                        // The chosen start may still sit on the CRLF or "(" itself. These two cuts
                        // keep only the text after the last delimiter.
                        tagType = tagType.Substring(tagType.LastIndexOf("\r\n") + 2);
                    }
                    if (tagType.IndexOf("(") != -1)
                    {
                        tagType = tagType.Substring(tagType.LastIndexOf("(") + 1);
                    }


                    // Each entry is the trimmed node name followed by the full bracketed match,
                    // for example "text(x=1 y=2)". PrintDw tests these entries by prefix.
                    list.Add(tagType.Trim() + mt.Groups[0].Value);
                }
            }
        }


        public static void Connect()
        {
            // Each pass resets both timeouts to 60 seconds. A read that throws is swallowed,
            // leaving bytes at 0, so CommandText becomes an empty string for that pass.
            while (networkStream != null && networkStream.CanRead)
            {
                int bytes = 0;
                try
                {
                    networkStream.ReadTimeout = 60000;
                    networkStream.WriteTimeout = 60000;

                    bytes = networkStream.Read(BufferData, 0, BufferData.Length);
                }
                catch
                {
                }

                if (BufferData != null)
                {
                    CommandText = Encoding.UTF8.GetString(BufferData, 0, bytes);
                }
            }
        }

        public static void SendCommand(string text)
        {
            // Raw commands go through the same encoding path as the print commands in PrintDw.
            SendData2Bluetooth(text);
        }


        static void MatchStringTable(string OutString, Regex r, List<string> list)
        {

            // Finds the node name the same way as MatchString, but handles only nodes named
            // exactly "table". It adds their inner nodes, the retrieve value, and the lines that
            // follow that value to the list.
            MatchCollection m = r.Matches(OutString);
            foreach (Match mt in m)
            {
                if (mt.Success)
                {
                    if (list == null)
                    {
                        list = new List<string>();
                    }

                    int i = mt.Index; //括号的位置

                    string before = OutString.Substring(0, i);

                    int t = before.LastIndexOf("\r\n");//换行位置
                    int left = before.LastIndexOf("(");//括号位置
                    t = (t == -1) ? 99999 : t;
                    left = (left == -1) ? 99999 : left;
                    int tag = t;
                    if (t > left)
                    {
                        tag = left;
                    }
                    if (tag == 99999)
                    {
                        tag = 0;
                    }
                    string tagType = OutString.Substring(tag, i - tag);
                    if (tagType.IndexOf("\r\n") != -1)
                    {
                        tagType = tagType.Substring(tagType.LastIndexOf("\r\n") + 2);
                    }
                    if (tagType.IndexOf("(") != -1)
                    {
                        tagType = tagType.Substring(tagType.LastIndexOf("(") + 1);
                    }

                    if (tagType == "table")
                    {
                        if (mt.Groups[0].Value.Length > 10)
                        {
                            string text1 = mt.Groups[0].Value;
                            // Dropping the leading "(" exposes the inner groups to the regex, so
                            // column=(...) definitions nested in the table are added as their own
                            // entries.
                            MatchString(text1.Substring(1, text1.Length - 1), r, list);
                            // "retrieve=\"" is 10 characters long. For text1
                            // "(retrieve=\"T\"\r\nx\r\n)", tables becomes "T\"\r\nx\r\n)", then
                            // the closing ")" is dropped. table becomes "T", and the remaining
                            // "\r\nx\r\n" yields the single entry "x".
                            string tables = text1.Substring(text1.IndexOf("retrieve=\"") + 10);
                            tables = tables.Substring(0, tables.Length - 1);
                            string table = tables.Substring(0, tables.IndexOf("\""));
                            list.Add("retrieve=" + table);
                            string datawindows = tables.Substring(tables.IndexOf("\"") + 1);
                            string[] windows = datawindows.Split(new string[1] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string data in windows)
                            {
                                list.Add(data.Trim());
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// 获取手机dpi
        /// </summary>
        /// <returns></returns>
        private static int GetDpi(Activity activity)
        {
            // Returns the display's DensityDpi as an int. The other metrics read here do not
            // affect the result.
            DisplayMetrics mDisplayMetrics = new DisplayMetrics();
            activity.WindowManager.DefaultDisplay.GetMetrics(mDisplayMetrics);

            int mWidthPixels = mDisplayMetrics.WidthPixels;
            int mHeightPixels = mDisplayMetrics.HeightPixels;
            float density = mDisplayMetrics.Density;
            int dpi = (int)mDisplayMetrics.DensityDpi;

            return dpi;
        }

        private static void SendData2Bluetooth(byte[] str)
        {
            // Writes synchronously on the caller's thread. A null stream makes this throw rather
            // than fail quietly.
            networkStream.Write(str, 0, str.Length);
        }

        private static void SendData2Bluetooth(string str)
        {
            // Strings are encoded with code page 54936 before writing, so Chinese text in the
            // commands reaches the printer as multi-byte characters. That code page must be
            // available to System.Text.Encoding.
            byte[] bytes1 = System.Text.Encoding.GetEncoding(54936).GetBytes(str);
            SendData2Bluetooth(bytes1);
        }


        /// <summary>
        /// 关闭流
        /// </summary>
        public static void Close()
        {
            // Returns early when the stream is null, so a second call to Close does nothing.
            if (networkStream == null)
            {
                return;
            }
            networkStream.Close();
            networkStream.Dispose();
            networkStream = null;
        }



        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="dwText"></param>
        public static bool PrintDw(Activity activity, string dwText)
        {
            double dpi = GetDpi(activity);
            List<string> list = new List<string>();
            List<string> listTable = new List<string>();
            // Uses .NET balancing groups. Open is pushed on each "(" and popped on each ")", and
            // (?(Open)(?!)) rejects any match with parentheses left open. Each match is therefore
            // one complete balanced group.
            Regex r = new Regex(@"\(((?<Open>\()|(?<-Open>\))|[^()])*(?(Open)(?!))\)");
            MatchString(dwText, r, list);
            // Table parsing runs on the same text separately. listTable ends up holding the
            // column=(...) definitions that feed noUse.
            MatchStringTable(dwText, r, listTable);
            Dictionary<Point, Hashtable> textHash = new Dictionary<Point, Hashtable>();
            Dictionary<string, Hashtable> noUse = new Dictionary<string, Hashtable>();//未使用的字段，作为初始值赋到text
            Dictionary<Point, Hashtable> textPiont = new Dictionary<Point, Hashtable>();

            Dictionary<string, DataTable> dttable = new Dictionary<string, DataTable>();


            Dictionary<string, string> bandGroup = new Dictionary<string, string>();

            foreach (string str in listTable)
            {
                // For "column=(name=a type=char)", Substring(8) removes "column=(" and the last
                // character is dropped. The nodename becomes "column", because the "=" before "("
                // is cut off.
                if (str.StartsWith("column=("))
                {
                    string table = string.Empty;
                    table = str.Substring(8);
                    table = table.Substring(0, table.Length - 1);
                    string[] textlist = table.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    Hashtable tableHash = new Hashtable();
                    tableHash.Add("nodename", str.Substring(0, str.IndexOf("(") - 1));

                    foreach (string text in textlist)
                    {
                        string[] t = text.Split('=');
                        // Only tokens with exactly one "=" are kept, and the first value for a key
                        // wins. Quotes are stripped from values.
                        if (t.Length == 2 && !tableHash.Contains(t[0]))
                        {
                            tableHash.Add(t[0], t[1].Replace("\"", ""));
                        }

                    }
                    // Column definitions are indexed by name, and the first definition seen for a
                    // name is kept.
                    if (tableHash.Contains("name") && !noUse.ContainsKey(tableHash["name"].ToString()))
                    {
                        noUse.Add(tableHash["name"].ToString(), tableHash);
                    }
                }

            }

            foreach (string str in list)
            {
                // Only compute, column and text nodes produce positioned items. Their prefix
                // lengths are 8, 7 and 5 characters.
                if (str.StartsWith("compute(") || str.StartsWith("column(") || str.StartsWith("text("))
                {
                    string table = string.Empty;
                    if (str.StartsWith("compute("))
                        table = str.Substring(8);
                    if (str.StartsWith("column("))
                        table = str.Substring(7);
                    if (str.StartsWith("text("))
                        table = str.Substring(5);
                    table = table.Substring(0, table.Length - 1);
                    string[] textlist = table.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    Hashtable textHashtable = new Hashtable();
                    textHashtable.Add("nodename", str.Substring(0, str.IndexOf("(")));
                    for (int i = 0; i < textlist.Length; i++)
                    {
                        string text = textlist[i];
                        string[] t = text.Split('=');
                        if (t.Length == 2 && !textHashtable.Contains(t[0]))
                        {
                            // A quoted value that contains a space splits into separate tokens.
                            // For example, text=" Name" yields the tokens text=" and Name", so the
                            // next token is used and the value becomes Name.
                            if (t[1] == "\"" && i + 1 < textlist.Length)
                            {
                                t[1] = textlist[i + 1];
                            }
                            textHashtable.Add(t[0], t[1].Replace("\"", ""));
                        }

                    }
                    if (textHashtable.Contains("x") && str.StartsWith("text("))
                    {
                        // int.Parse requires both x and y to be present and numeric. A node with x
                        // but no y throws here.
                        Point p = new Point(int.Parse(textHashtable["x"].ToString()), int.Parse(textHashtable["y"].ToString()));
                        if (!textPiont.ContainsKey(p))
                        {
                            textPiont.Add(p, textHashtable);
                        }
                    }
                    else if (textHashtable.Contains("x"))
                    {
                        //将无用的text放到列里面去
                        Hashtable itemText;
                        // A column node whose name matches a table column definition takes any
                        // keys it lacks from that definition. The definition is then removed from
                        // noUse, so it merges only once.
                        if (textHashtable["nodename"].ToString() == "column" && textHashtable.Contains("name") && noUse.TryGetValue(textHashtable["name"].ToString(), out itemText))
                        {
                            string name = textHashtable["name"].ToString();
                            noUse.Remove(name);
                            foreach (string t in itemText.Keys)
                            {
                                if (!textHashtable.Contains(t))
                                {
                                    textHashtable.Add(t, itemText[t]);
                                }
                            }

                        }
                        Point p = new Point(int.Parse(textHashtable["x"].ToString()), int.Parse(textHashtable["y"].ToString()));
                        // When two nodes share a position, the first one parsed is kept.
                        if (!textHash.ContainsKey(p))
                        {
                            textHash.Add(p, textHashtable);
                        }
                    }
                }
            }
            //排序
            List<KeyValuePair<Point, Hashtable>> listPoint = new List<KeyValuePair<Point, Hashtable>>(textPiont);
            // Orders entries by y and then by x, which is top-to-bottom, left-to-right reading
            // order. The dictionary is then cleared and refilled in that sequence.
            listPoint.Sort((KeyValuePair<Point, Hashtable> s1, KeyValuePair<Point, Hashtable> s2) =>
            {
                return (s1.Key.Y.CompareTo(s2.Key.Y) == 0) ? s1.Key.X.CompareTo(s2.Key.X) : s1.Key.Y.CompareTo(s2.Key.Y);
            });
            textPiont.Clear();
            foreach (KeyValuePair<Point, Hashtable> kpString in listPoint)
            {
                textPiont.Add(kpString.Key, kpString.Value);
            }

            List<KeyValuePair<Point, Hashtable>> listHash = new List<KeyValuePair<Point, Hashtable>>(textHash);
            listHash.Sort((KeyValuePair<Point, Hashtable> s1, KeyValuePair<Point, Hashtable> s2) =>
            {
                return (s1.Key.Y.CompareTo(s2.Key.Y) == 0) ? s1.Key.X.CompareTo(s2.Key.X) : s1.Key.Y.CompareTo(s2.Key.Y);
            });
            textHash.Clear();
            foreach (KeyValuePair<Point, Hashtable> kpString in listHash)
            {
                textHash.Add(kpString.Key, kpString.Value);
            }




            // Each call to PrintDw starts another reader on the same stream. IsBackground stops
            // that thread from keeping the process alive.
            new System.Threading.Thread(Connect) { IsBackground = true }.Start();//接收打印机的返回,不阻塞发送
            // The label is set to 75×50 mm with a 2 mm gap, the buffer is cleared, then text, two
            // QR codes and a barcode are drawn before PRINT 1. Every command ends in CRLF.
            SendData2Bluetooth("SIZE 75 mm,50 mm\r\n");
            SendData2Bluetooth("GAP 2 mm,2 mm\r\n");
            SendData2Bluetooth("DENSITY 5\r\n");
            SendData2Bluetooth("REFERENCE 0,0\r\n");
            SendData2Bluetooth("CLS\r\n");
            SendData2Bluetooth("TEXT 25,20,\"TSS24.BF2\",0,1,1,\"English.abcdefg.ABCDEFG\"\r\n");
            SendData2Bluetooth("TEXT 25,60,\"TSS24.BF2\",0,1,1,\"" + "汉字测试汉字测试" + "\"\r\n");
            SendData2Bluetooth("QRCODE 20,100,L,7,A,0,\"http://www.baidu.com\"\r\n");
            SendData2Bluetooth("QRCODE 320,100,L,7,A,0,\"http://www.baidu.com\"\r\n");
            SendData2Bluetooth("BARCODE 20,300,\"128M\",70,0,0,2,2,\"1234567890ABCDEFG\"\r\n");
            SendData2Bluetooth("PRINT 1\r\n");


            // Returns true whenever no write throws. A failed write reaches the caller as an
            // exception, not as false.
            return true;
        }
    }

}
