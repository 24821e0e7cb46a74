/*
 * Turns a DW layout string into field tables keyed by position and drives a label printer over a
 * shared stream. PrintDw splits the text with a balanced-parenthesis regex through MatchString and
 * MatchStringTable. It merges table column settings into positioned column entries and orders
 * entries by row, then column. It then starts Connect on a background thread to read printer
 * replies and writes a set sequence of label commands through SendData2Bluetooth. All I/O uses the
 * static networkStream, which callers must assign before printing and release with Close.
 */
using Android.App;
using Android.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Point = System.Drawing.Point;

namespace erp.print
{
	class Print
	{
		/// <summary>
		/// Shared by the writing methods and the Connect reader thread; Close sets it to null,
		/// which ends the Connect loop.
		/// </summary>
		public static Stream networkStream;
		/// <summary>asDW字符串需要根据分割符 拆分完毕的列</summary>
		/// <param name="OutString"></param>
		/// <param name="r"></param>
		/// <param name="list"></param>
		private static void MatchString(string OutString, Regex r, List<string> list)
		{
			//获得正则表达式返回的匹配结果
			MatchCollection matches = r.Matches(OutString);
			foreach (Match match in matches)
			{
				if (match.Success)
				{
					if (list == null)
					{
						list = new List<string>();
					}
					// The keyword is taken from the text just before the match: the part after the
					// last line break or "(" that precedes it, or from the start if neither
					// exists. For "\r\ntext(x=1 y=2)" the prefix "\r\ntext" yields "text", and
					// "text(x=1 y=2)" is added.
					var n = match.Index;
					var tempStr = OutString.Substring(0, n);

					var l1 = tempStr.LastIndexOf("\r\n");
					var l2 = tempStr.LastIndexOf("(");
					// A missing separator becomes 99999, so the smaller of the two positions is
					// the one that really exists; if both are missing, l3 becomes 0.
					l1 = l1 == -1 ? 99999 : l1;
					l2 = l2 == -1 ? 99999 : l2;
					var l3 = l1;
					if (l1 > l2)
					{
						l3 = l2;
					}
					if (l3 == 99999)
					{
						l3 = 0;
					}
					// l3 may point before the nearer separator, so the two trims below cut to what
					// follows the last line break and then the last "(".
					var t2 = OutString.Substring(l3, n - l3);
					if (t2.IndexOf("\r\n") != -1)
					{
						t2 = t2.Substring(t2.LastIndexOf("\r\n") + 2);
					}
					if (t2.IndexOf("(") != -1)
					{
						t2 = t2.Substring(t2.LastIndexOf("(") + 1);
					}
					list.Add(t2.Trim() + match.Groups[0].Value);
				}
			}
		}
		private static void MatchStringTable(string OutString, Regex r, List<string> list)
		{
			//获得正则表达式返回的匹配结果
			MatchCollection matches = r.Matches(OutString);
			foreach (Match match in matches)
			{
				if (match.Success)
				{
					if (list == null)
					{
						list = new List<string>();
					}
					var n = match.Index;
					var tempStr = OutString.Substring(0, n);

					var l1 = tempStr.LastIndexOf("\r\n");
					var l2 = tempStr.LastIndexOf("(");
					l1 = l1 == -1 ? 99999 : l1;
					l2 = l2 == -1 ? 99999 : l2;
					var l3 = l1;
					if (l1 > l2)
					{
						l3 = l2;
					}
					if (l3 == 99999)
					{
						l3 = 0;
					}
					var t2 = OutString.Substring(l3, n - l3);
					if (t2.IndexOf("\r\n") != -1)
					{
						t2 = t2.Substring(t2.LastIndexOf("\r\n") + 2);
					}
					if (t2.IndexOf("(") != -1)
					{
						t2 = t2.Substring(t2.LastIndexOf("(") + 1);
					}
					// Only a "table" group longer than 10 characters is expanded; its entries go
					// into the same list as the parts found below.
					if (t2 == "table" && match.Groups[0].Value.Length > 10)
					{
						var mmm = match.Groups[0].Value;
						// Drops only the opening "(" so the inner "column=(...)" style groups
						// match at top level and come back with keywords such as "column=".
						MatchString(mmm.Substring(1, mmm.Length - 1), r, list);
						// Takes the text after retrieve=", drops the group's final ")", and keeps
						// up to the next quote as the retrieve value.
						var rrvALUE1 = mmm.Substring(mmm.IndexOf("retrieve=\"") + 10);
						rrvALUE1 = rrvALUE1.Substring(0, rrvALUE1.Length - 1);
						var rrvALUE2 = rrvALUE1.Substring(0, rrvALUE1.IndexOf("\""));
						list.Add("retrieve=" + rrvALUE2);
						var rrvALUE3 = rrvALUE1.Substring(rrvALUE1.IndexOf("\"") + 1);

						// Whatever follows the closing quote is added line by line, trimmed, with
						// empty lines skipped.
						var xxxxx = rrvALUE3.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
						foreach (var item in xxxxx)
						{
							list.Add(item.Trim());
						}
					}
				}
			}
		}
        
		//获取 dpi 密度
		private static int GetDpi(Activity activity)
		{
			// Only the display's DensityDpi is returned; the other metrics are read but do not
			// affect the result.
			DisplayMetrics metric = new DisplayMetrics();
			activity.WindowManager.DefaultDisplay.GetMetrics(metric);
			var width = metric.WidthPixels;  //屏幕宽度
			var height = metric.HeightPixels;
			var density = metric.Density;    //屏幕密度
			var dpi = (int)metric.DensityDpi;
			return dpi;
		}
		#region 操作蓝牙
		private static void SendData2Bluetooth(byte[] str)
		{
			networkStream.Write(str, 0, str.Length);
		}
		/// <summary>
		/// Commands are sent as code page 54936 bytes so Chinese text reaches the printer in that
		/// encoding.
		/// </summary>
		private static void SendData2Bluetooth(string str)
		{
			//编码为gbk其实就是54936
			byte[] b = Encoding.GetEncoding(54936).GetBytes(str);
			SendData2Bluetooth(b);
		}

		/// <summary>
		/// Holds the latest printer reply and is overwritten on each read.
		/// </summary>
		static string CommandText = string.Empty;
		static byte[] BufferData = new byte[1024];
		public static void Connect()
		{
			while (true)
			{
				// Exits once Close has nulled the stream or it can no longer be read.
				if (networkStream == null || !networkStream.CanRead)
				{
					return;
				}
				int n = 0;
				try
				{
					networkStream.ReadTimeout = 60000;
					networkStream.WriteTimeout = 60000;
					// A failed or timed-out read is swallowed, leaving n at 0, so CommandText
					// becomes an empty string.
					n = networkStream.Read(BufferData, 0, BufferData.Length);
				}
				catch { }
				if (BufferData != null)
				{
					CommandText = Encoding.UTF8.GetString(BufferData, 0, n);
				}
			}
		}
		public static void SendCommand(string text)
		{
			SendData2Bluetooth(text);
		}
		#endregion
		#region 打印
		/// <summary>解析DW数据并发送标签打印指令</summary>
		/// <param name="activity">当前Activity 用于读取dpi</param>
		/// <param name="dwText">DW数据字符串</param>
		/// <returns>成功返回true</returns>
		public static bool PrintDw(Activity activity, string dwText)
		{
			var dpi = GetDpi(activity);
			List<string> lt = new List<string>();
			List<string> lt2 = new List<string>();
			// .NET balancing groups push on "(" and pop on ")"; the final conditional fails on
			// unbalanced text, so each match is one outermost parenthesized span with its nested
			// pairs.
			Regex r = new Regex(@"\(((?<Open>\()|(?<-Open>\))|[^()])*(?(Open)(?!))\)");
			MatchString(dwText, r, lt);
			MatchStringTable(dwText, r, lt2);
			//拆分完毕
			//开始组合
			var dic_Text = new Dictionary<Point, Hashtable>();
			var dic_Setting = new Dictionary<string, Hashtable>();
			var dic_TextHide = new Dictionary<Point, Hashtable>();
			var dic_Retrieve = new Dictionary<string, DataTable>();
			var dic_Dddw = new Dictionary<string, string>();
			foreach (var item in lt2)
			{
				// Table column settings are keyed by name, and the first definition of a name
				// wins.
				if (item.StartsWith("column=("))
				{
					var value = string.Empty;
					value = item.Substring(8);
					value = value.Substring(0, value.Length - 1);
					var c = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
					Hashtable hashtable = new Hashtable();
					// The "- 1" drops the "=" so the node name is "column".
					hashtable.Add("nodename", item.Substring(0, item.IndexOf("(") - 1));
					foreach (var ccc in c)
					{
						var dd = ccc.Split('=');
						// Tokens with no "=" or with more than one "=" are ignored, and the first
						// value for a key is kept.
						if (dd.Length == 2) //如果存在等号
						{
							if (!hashtable.Contains(dd[0]))
							{
								hashtable.Add(dd[0], dd[1].Replace("\"", ""));
							}
						}
					}
					if (hashtable.Contains("name"))
					{
						if (!dic_Setting.ContainsKey(hashtable["name"].ToString()))
						{
							dic_Setting.Add(hashtable["name"].ToString(), hashtable);
						}
					}
				}
			}
			foreach (var item in lt)
			{
				if (item.StartsWith("compute(") || item.StartsWith("column(") || item.StartsWith("text("))
				{
					var value = string.Empty;
					if (item.StartsWith("compute("))
					{
						value = item.Substring(8);
					}
					if (item.StartsWith("column("))
					{
						value = item.Substring(7);
					}
					if (item.StartsWith("text("))
					{
						value = item.Substring(5);
					}
					value = value.Substring(0, value.Length - 1);
					var b = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
					Hashtable hashtable = new Hashtable();
					hashtable.Add("nodename", item.Substring(0, item.IndexOf("(")));
					for (int i = 0; i < b.Length; i++)
					{
						var ccc = b[i];
						var dd = ccc.Split('=');
						if (dd.Length == 2) //如果存在等号
						{
							if (!hashtable.Contains(dd[0]))
							{
								// A quoted value with a leading space splits into `text="` and the
								// next token, so the next token becomes the value; for `text="
								// abc"` it becomes "abc".
								if (dd[1] == "\"" && i + 1 < b.Length)
								{
									dd[1] = b[i + 1];
								}
								hashtable.Add(dd[0], dd[1].Replace("\"", ""));
							}
						}
					}
					// Text labels are kept apart from data fields; both x and y must parse as
					// integers, or int.Parse throws.
					if (hashtable.Contains("x") && item.StartsWith("text("))
					{
						Point point = new Point(int.Parse(hashtable["x"].ToString()), int.Parse(hashtable["y"].ToString()));
						if (!dic_TextHide.ContainsKey(point))
						{
							dic_TextHide.Add(point, hashtable);
						}
						continue;
					}
					if (hashtable.Contains("x"))
					{
						Hashtable s1;
						// A column takes any table settings it lacks; the setting is removed, so
						// only the first column with that name gets it.
						if (hashtable["nodename"].ToString() == "column" && hashtable.Contains("name") && dic_Setting.TryGetValue(hashtable["name"].ToString(), out s1))
						{
							var name = hashtable["name"].ToString();
							dic_Setting.Remove(name);
							foreach (string s2 in s1.Keys)
							{
								if (!hashtable.Contains(s2))
								{
									hashtable.Add(s2, s1[s2]);
								}

							}
						}
						Point point = new Point(int.Parse(hashtable["x"].ToString()), int.Parse(hashtable["y"].ToString()));
						// Entries at the same (x,y) point are not replaced, so the first one
						// parsed wins.
						if (!dic_Text.ContainsKey(point))
						{
							dic_Text.Add(point, hashtable);
						}
					}
				}
			}
			var dic_TextSortBy = new List<KeyValuePair<Point, Hashtable>>(dic_TextHide);
			// The order is by y, then by x: top to bottom, then left to right.
			dic_TextSortBy.Sort((s1, s2) =>
			{
				return s1.Key.Y != s2.Key.Y ? s1.Key.Y.CompareTo(s2.Key.Y) : s1.Key.X.CompareTo(s2.Key.X);
			});
			dic_TextHide.Clear();
			foreach (var item in dic_TextSortBy)
			{
				dic_TextHide.Add(item.Key, item.Value);
			}
			var dic_DetailDataSortBy = new List<KeyValuePair<Point, Hashtable>>(dic_Text);
			{
				dic_DetailDataSortBy.Sort((s1, s2) =>
				{
					return s1.Key.Y != s2.Key.Y ? s1.Key.Y.CompareTo(s2.Key.Y) : s1.Key.X.CompareTo(s2.Key.X);
				});
				dic_Text.Clear();
				foreach (var item in dic_DetailDataSortBy)
				{
					dic_Text.Add(item.Key, item.Value);
				}

			}
			// The reader starts before the writes so printer replies are drained while commands
			// are sent.
			new System.Threading.Thread(Connect) { IsBackground = true }.Start();//接收打印机的返回,不阻塞发送
			// The label is 75×50 mm with a 2 mm gap, density 5 and origin 0,0; CLS clears the
			// image buffer before text, two QR codes and a barcode are drawn, and PRINT 1 prints
			// one copy.
			SendData2Bluetooth("SIZE 75 mm,50 mm\r\n");
			SendData2Bluetooth("GAP 2 mm,2 mm\r\n");
			SendData2Bluetooth("DENSITY 5\r\n");
			SendData2Bluetooth("REFERENCE 0,0\r\n");
			SendData2Bluetooth("CLS\r\n");
			SendData2Bluetooth("TEXT 25,20,\"TSS24.BF2\",0,1,1,\"English.abcdefg.ABCDEFG\"\r\n");
			SendData2Bluetooth("TEXT 25,60,\"TSS24.BF2\",0,1,1,\"汉字测试汉字测试\"\r\n");
			SendData2Bluetooth("QRCODE 20,100,L,7,A,0,\"http://www.baidu.com\"\r\n");
			SendData2Bluetooth("QRCODE 320,100,L,7,A,0,\"http://www.baidu.com\"\r\n");
			SendData2Bluetooth("BARCODE 20,300,\"128M\",70,0,0,2,2,\"1234567890ABCDEFG\"\r\n");
			SendData2Bluetooth("PRINT 1\r\n");
			// Returns true whenever the writes complete; exceptions are not caught here.
			return true;
		}

		#endregion

		public static void Close()
		{
			if (networkStream == null)
			{
				return;
			}
			// Setting the field to null after Dispose makes later Close calls return at once.
			networkStream.Close();
			networkStream.Dispose();
			networkStream = null;
		}
	}
}
