/*
 * Static helpers for an Android client: device identifiers, runtime permission requests, plain
 * HTTP GET/POST, a daily text log, recursive folder cleanup, text width and padding that count
 * non-ASCII characters as two columns, and printing through the Android print service. appFolder
 * is the shared root on disk for logs, splash-screen images and downloaded print files. appDomain
 * lists the servers that Of_DownLoadAdImg tries in order. The HTTP helpers report failures as a
 * string that starts with "-1,", and Of_DownLoadAdImg relies on that prefix before it parses a
 * reply with JsonHelper and then calls DownloadFile. Some identifiers and ad state are kept in
 * MysysSet settings under the "app" and "ad" sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Compression;
using Android.Provider;
using Android.Content.PM;
using Android.Views.InputMethods;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Data;
using baseclass;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Android.Content.Res;
using Android.Graphics.Drawables;
using System.Diagnostics;
using Android.Net.Wifi;
using Android.Bluetooth;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android;
using Android.App;
using Android.OS;
using System.Collections.Concurrent;
using Android.Print;
using Android.Webkit;
using Android.Views.Animations;

namespace erp.print
{
    /// <summary>
    /// Every member except getImageThumbnail is static, so callers use the class without creating
    /// an instance; the static fields appFolder and appDomain are declared at the end of the class
    /// but are read by Log, Of_DownLoadAdImg and doPrintPdf.
    /// </summary>
    class Tools
    {
        public const string AppID = "MO";//操作员_condition不传值时默认传当前AppID
        public static string CompanyList { get; set; } = "";//操作员_公司编号，拆分查询是会用到

        public static DateTime LoginDate;//用户端登录日期

        //唯一名称字符串
        public static string GuidTo16String()
        {
            // Multiplies (byte + 1) over all 16 GUID bytes in an unchecked long, so the product
            // wraps on overflow; subtracting the current tick count and formatting as hex gives up
            // to 16 hex digits, and a negative difference prints as its full 16-digit
            // two's-complement form. For example, bytes 1 and 2 alone would give 2 × 3 = 6 before
            // the subtraction.
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= ((int)b + 1);
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }
        //唯一名称long型
        public static long GuidToLongID()
        {
            // Takes the first 8 bytes of a fresh GUID as an Int64, so the ID can be negative and
            // carries only half of the GUID's randomness.
            byte[] buffer = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt64(buffer, 0);
        }
        /// <summary>   
        /// 检查装备权限   
        /// </summary>   
        /// <param name="activity">Activity.</param>  
        public static bool CheckPermission(Android.App.Activity activity)
        {
            // Returns true at once when all six permissions are already granted; otherwise it
            // shows an optional hint, issues one request for all six with request code 10, and
            // rechecks.
            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ReadExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ReadPhoneState) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessCoarseLocation) != (int)Android.Content.PM.Permission.Granted
                )
            {
                // The hint dialog appears only when Android reports that a rationale should be
                // shown for at least one of the six permissions, which is typically after the user
                // has denied one before.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.WriteExternalStorage) ||
                    ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.ReadExternalStorage) ||
                    ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.ReadPhoneState) ||
                    ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.Camera) ||
                    ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.AccessFineLocation) ||
                    ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.AccessCoarseLocation)
                )
                {
                    // Any failure while building or showing the dialog on the application context
                    // is swallowed, so the permission request below still runs.
                    try
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(activity.ApplicationContext);
                        builder.SetTitle("提示：");
                        builder.SetMessage("请开通相关权限，否则无法正常使用本应用！");
                        builder.SetNegativeButton("确定", delegate { return; });
                        builder.Show();
                    }
                    catch { }
                }
                // Request code 10 is also used by Permission_Camera and
                // Permission_ReadExternalStorage, so a result handler cannot tell these requests
                // apart by code alone.
                ActivityCompat.RequestPermissions(activity, new string[]
                {
                    Android.Manifest.Permission.WriteExternalStorage,
                    Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.ReadPhoneState,
                    Android.Manifest.Permission.Camera,
 Android.Manifest.Permission.AccessFineLocation,
                    Android.Manifest.Permission.AccessCoarseLocation
            }, 10);
            }
            else
            {
                return true;
            }
            // RequestPermissions returns without waiting for the user's answer, so this recheck
            // reports the grant state at the moment of the call.
            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.WriteExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ReadExternalStorage) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ReadPhoneState) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != (int)Android.Content.PM.Permission.Granted
                  || ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessCoarseLocation) != (int)Android.Content.PM.Permission.Granted
                )
            {
                return false;
            }
            return true;
        }
        public static bool Permission_Camera(Android.App.Activity activity)
        {
            // When the camera permission is missing, this requests it and then blocks the calling
            // thread while it waits for an answer stored in CacheHelper; it returns true
            // immediately if the permission is already granted.
            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) != (int)Android.Content.PM.Permission.Granted)
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.Camera))
                {
                    try
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(activity.ApplicationContext);
                        builder.SetTitle("提示：");
                        builder.SetMessage("请打开相关权限，否则无法正常使用此功能！");
                        builder.SetNegativeButton("确定", delegate { return; });
                        builder.Show();
                    }
                    catch { }
                }

                ActivityCompat.RequestPermissions(activity, new string[] { Android.Manifest.Permission.Camera }, 10);

                // The loop polls every 100 ms and gives up after 100 tries, so it waits about 10
                // seconds at most. It needs both the recode and result cache entries to be
                // non-empty before it stops.
                string result = "";
                for (int k = 0; ; k++)
                {
                    if (k >= 100)
                    {
                        return false;
                    }
                    string recode = CacheHelper.Get("android.permission.CAMERA.recode", "");
                    result = CacheHelper.Get("android.permission.CAMERA.result", "");
                    if (!string.IsNullOrEmpty(recode) && !string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                // Both entries are removed after reading so that the next call waits for a fresh
                // answer instead of seeing this one.
                CacheHelper.Remove("android.permission.CAMERA.recode");
                CacheHelper.Remove("android.permission.CAMERA.result");
                // The stored result is compared as text with the integer value of
                // Permission.Granted, so any other value, including a denial, yields false.
                if (result == ((int)Android.Content.PM.Permission.Granted).ToString())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        public static bool Permission_ReadExternalStorage(Android.App.Activity activity)
        {
            // Follows the same request-and-poll pattern as Permission_Camera, but uses the
            // READ_EXTERNAL_STORAGE cache keys and the same 10-second limit.
            if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.ReadExternalStorage) != (int)Android.Content.PM.Permission.Granted)
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Android.Manifest.Permission.ReadExternalStorage))
                {
                    try
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(activity.ApplicationContext);
                        builder.SetTitle("提示：");
                        builder.SetMessage("请打开相关权限，否则无法正常使用此功能！");
                        builder.SetNegativeButton("确定", delegate { return; });
                        builder.Show();
                    }
                    catch { }
                }

                ActivityCompat.RequestPermissions(activity, new string[] { Android.Manifest.Permission.ReadExternalStorage }, 10);

                string result = "";
                for (int k = 0; ; k++)
                {
                    if (k >= 100)
                    {
                        return false;
                    }
                    string recode = CacheHelper.Get("android.permission.READ_EXTERNAL_STORAGE.recode", "");
                    result = CacheHelper.Get("android.permission.READ_EXTERNAL_STORAGE.result", "");
                    if (!string.IsNullOrEmpty(recode) && !string.IsNullOrEmpty(result))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                CacheHelper.Remove("android.permission.READ_EXTERNAL_STORAGE.recode");
                CacheHelper.Remove("android.permission.READ_EXTERNAL_STORAGE.result");
                if (result == ((int)Android.Content.PM.Permission.Granted).ToString())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        //彻底结束程序
        public static void EXIT(Android.App.Activity context)
        {
            // The activity is finished first, and the home screen is brought to the front before
            // the process is killed, so the user lands on the launcher rather than on a blank or
            // crashing window.
            context.Finish();
            Thread.Sleep(100);

            var context1 = new ContextWrapper(context);
            var intent = new Intent(Intent.ActionMain);

            intent.AddCategory(Intent.CategoryHome);
            intent.SetFlags(ActivityFlags.NewTask);

            context1.StartActivity(intent);
            // Killing the process on a separate thread lets StartActivity return before the
            // process ends.
            new Thread(() =>
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }).Start();
        }
        /// <summary>
        /// Caches the device ID read from the "app"/"id" setting; while that setting is empty,
        /// every read of DeviceID queries MysysSet again.
        /// </summary>
        private static string _deviceId = null;
        public static string DeviceID
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceId))
                {
                    _deviceId = MysysSet.of_GetMySysSet("app", "id", "");
                }
                return _deviceId;
            }
        }
        //取设备唯一号
        public static string GetMEID(Android.App.Activity activity)
        {
            string cstrID = "";
            // Android ID is used as-is when it passes both checks below; otherwise a fallback
            // value is hashed with DES.Md5_16. Either way the result is prefixed with "web-".
            cstrID = Android.Provider.Settings.Secure.GetString(activity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            if (!string.IsNullOrEmpty(cstrID))
            {
                bool flag = true;
                char c = '0';
                int n = 0;
                //重新赋值
                foreach (char item in cstrID.ToCharArray())
                {
                    // Compares every character with the first one; flag stays true only when the
                    // whole ID repeats a single character, such as "0000000000000000".
                    if (n == 0)
                    {
                        c = item;
                    }
                    if (item != c)
                    {
                        flag = false;
                        break;
                    }
                    n++;
                }
                //如果为同一值，说明此id无法获取
                if (flag)
                {
                    cstrID = "";
                }
                // IDs of six characters or fewer are also rejected. For example, "abc123" becomes
                // empty here and falls through to the fallback chain.
                if (cstrID.Length <= 6)
                {
                    cstrID = "";
                }
            }
            if (string.IsNullOrEmpty(cstrID))
            {
                // The fallback reads the Android ID again, then the Wi-Fi MAC address, then the
                // default Bluetooth adapter address, and stops at the first non-empty value.
                Android.Net.Wifi.WifiManager wifi = (WifiManager)activity.GetSystemService(Context.WifiService);

                string strId = "";
                //WIFI
                if (string.IsNullOrEmpty(strId))
                {
                    strId = Android.Provider.Settings.Secure.GetString(activity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                }
                if (string.IsNullOrEmpty(strId))
                {
                    strId = wifi.ConnectionInfo.MacAddress;
                }
                if (string.IsNullOrEmpty(strId))
                {
                    strId = Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Address;
                }
                // The fallback source is always passed through DES.Md5_16, so devices that use the
                // fallback and devices with a usable Android ID produce IDs in different formats.
                cstrID = DES.Md5_16(strId);
            }
            // The "web-" prefix is added on both paths, including when both branches produced an
            // empty ID.
            cstrID = "web-" + cstrID;
            return cstrID;
        }

        // 获取版本号(内部识别号)
        public static string getVersionName(Android.Content.Context context)
        {
            try
            {
                // Reads VersionName from the installed package's info; on any exception it logs
                // the message and returns an empty string.
                PackageManager manager = context.PackageManager;
                PackageInfo info = manager.GetPackageInfo(context.PackageName, 0);
                string version = info.VersionName;
                return version;
            }
            catch (Exception ex)
            {
                Log("getVersionNameError", ex.Message, "Log");
                return "";
            }
        }

        //获取版本号index
        public static int getVersionCode(Android.Content.Context context)
        {
            try
            {
                PackageManager manager = context.PackageManager;
                PackageInfo info = manager.GetPackageInfo(context.PackageName, 0);
                // VersionCode is the integer build number; -1 is returned on failure so callers
                // can tell a failure from a real code.
                int versionCode = info.VersionCode;
                return versionCode;
            }
            catch (Exception ex)
            {
                Log("getVersionCodeError", ex.Message, "Log");
                return -1;
            }
        }

        public static void HideKeyboard(Android.App.Activity activity)
        {
            //隐藏键盘
            InputMethodManager imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            if (imm != null)
            {
                // Uses the token of the activity window's decor view, so the keyboard is hidden no
                // matter which view currently has focus.
                imm.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
            }
        }
        /// <summary>
        /// 通过HttpWebRequest提交网站缓慢的话会导致UI线程假死状态，应该用在线程中运行
        /// </summary>
        /// <param name="postUrl"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public static string HttpPost(string postUrl, string postData)
        {
            // Empty or null URLs and URLs shorter than 8 characters return an empty string without
            // any network call; the length check also keeps Substring(0, 8) below in range.
            if (string.IsNullOrEmpty(postUrl))
            {
                return "";
            }
            if (postUrl.Length < 8)
            {
                return "";
            }
            if (postUrl.Substring(0, 7).ToLower() != "http://" && postUrl.Substring(0, 8).ToLower() != "https://")
            {
                postUrl = "http://" + postUrl;
            }
            Stream outstream = null;
            Stream instream = null;
            StreamReader sr = null;
            HttpWebResponse response = null;
            HttpWebRequest request = null;
            Encoding encoding = Encoding.UTF8;
            // postData is sent as UTF-8 bytes with the form-urlencoded content type, so callers
            // must escape values themselves.
            byte[] data = encoding.GetBytes(postData);
            // 准备请求...  
            try
            {
                // 设置参数
                request = WebRequest.Create(postUrl) as HttpWebRequest;
                // A new CookieContainer is created for each request, so no cookies carry over
                // between calls.
                CookieContainer cookieContainer = new CookieContainer();
                request.CookieContainer = cookieContainer;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                // The timeout of 1000 ms covers waiting for the response; a slow server therefore
                // ends up in the catch block.
                request.Timeout = 1000;
                outstream = request.GetRequestStream();
                outstream.Write(data, 0, data.Length);
                outstream.Close();
                //发送请求并获取相应回应数据
                response = request.GetResponse() as HttpWebResponse;
                //直到request.GetResponse()程序才开始向目标网页发送Post请求
                instream = response.GetResponseStream();
                sr = new StreamReader(instream, encoding);
                //返回结果网页（html）代码
                string content = sr.ReadToEnd();
                string err = string.Empty;
                return content;
            }
            catch (Exception ex)
            {
                // Every failure, including timeouts and HTTP error statuses, is returned as "-1,"
                // followed by the exception message, and callers test for this prefix.
                return "-1," + ex.Message;
            }
        }

        /// <summary>
        /// 获取网页数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string HttpGet(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return "";
            }
            if (url.Length < 8)
            {
                return "";
            }
            if (url.Substring(0, 7).ToLower() != "http://" && url.Substring(0, 8).ToLower() != "https://")
            {
                url = "http://" + url;
            }
            try
            {
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse webReponse = (HttpWebResponse)webrequest.GetResponse();
                string strResult = string.Empty;
                string strLine = "";
                string strValue = "";
                // The body is read only for status 200. HttpWebRequest throws for 4xx and 5xx, so
                // those reach the catch block, while other non-200 statuses return an empty
                // string.
                if (webReponse.StatusCode == HttpStatusCode.OK)//访问成功
                {
                    Stream rspstream = webReponse.GetResponseStream();
                    StreamReader SReader = new StreamReader(rspstream, Encoding.UTF8);
                    while ((strLine = SReader.ReadLine()) != null)
                    {
                        // Lines are joined with CRLF, so a non-empty result always ends with
                        // "\r\n", even when the body had no final newline.
                        strValue += strLine + "\r\n";
                    }
                }
                return strValue;
            }
            catch (System.Exception errormsg)
            {
                return "-1," + errormsg.Message;
            }
        }
        /// <summary>
        /// 获取当前设备是否有可用网络
        /// </summary>
        /// <returns>bool类型的值</returns>
        public static bool IsInternet()
        {
            try
            {
                //Socket连接，并且尝试连接公共DNS的tcp服务端
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Reachability is judged by a TCP connect to this fixed public address on port 53,
                // so the result is true only when that connection succeeds and does not prove that
                // the app's own servers can be reached.
                IPAddress ip = IPAddress.Parse("8.8.8.8");
                IPEndPoint ip_endpoint = new IPEndPoint(ip, 53);
                // Connect blocks until the connection succeeds or the operating system gives up,
                // so this should not be called on the UI thread.
                socket.Connect(ip_endpoint);
                socket.Close();
                socket.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Action"></param>
        /// <param name="strText"></param>
        /// <param name="FolderName"></param>
        public static void Log(string Action, string strText, string FolderName = "Log")
        {
            // Each day gets its own folder under appFolder/log, and FolderName picks the file
            // inside it, so the default writes to log/<date>/Log.txt.
            string folder = appFolder + @"/log" + "/" + DateTime.Now.ToString("yyyy-MM-dd") + "/";
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            string path = folder + FolderName + ".txt";
            StringBuilder str = new StringBuilder();
            str.Append("Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n");
            str.Append("Action:" + Action + "\r\n");
            str.Append("Message:" + strText + "\r\n");
            StreamWriter sw = null;
            // Each entry consists of Time, Action and Message lines followed by a blank line that
            // WriteLine adds. The writer is closed after every entry, so each call reopens the
            // file.
            if (!File.Exists(path))
            {
                sw = File.CreateText(path);
            }
            else
            {
                sw = File.AppendText(path);
            }
            sw.WriteLine(str.ToString());
            sw.Close();
        }

        //删除文件夹以及文件夹下的文件和子文件夹
        public static void DeleteFolder(string dir)
        {
            try
            {
                // Deletes the contents of dir recursively; dir itself is kept. Files and folders
                // whose names start with "." are skipped.
                foreach (string d in Directory.GetFileSystemEntries(dir))
                {
                    if (File.Exists(d))
                    {
                        // A skipped dot-file stays in its folder, so that folder is still not
                        // empty when Directory.Delete runs.
                        if (Path.GetFileName(d).StartsWith(".")) continue;
                        FileInfo fi = new FileInfo(d);
                        //此处错误:Xamarin.iOS 目前不支持 Readon File(readonly文件删除失败)
                        if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            fi.Attributes = FileAttributes.Normal;
                        File.Delete(d); //直接删除其中的文件  
                    }
                    else
                    {
                        // The folder name is taken after the last slash once backslashes are
                        // normalised, so the dot check works with either separator.
                        string dirname = d.Substring(d.Replace('\\', '/').LastIndexOf('/') + 1);
                        if (dirname.StartsWith(".")) continue;
                        DirectoryInfo d1 = new DirectoryInfo(d);
                        // Only non-empty subfolders are recursed into; empty ones go straight to
                        // Directory.Delete.
                        if (d1.GetFileSystemInfos().Length != 0)
                        {
                            DeleteFolder(d1.FullName);////递归删除子文件夹
                        }
                        // The single outer catch means the first exception, such as a folder that
                        // still holds a skipped dot-entry, silently ends the sweep and leaves the
                        // remaining entries in place.
                        Directory.Delete(d); //删除已空文件夹  
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 拷贝到剪贴板
        /// </summary>
        public static void ClipboardManager(Activity activity, string text)
        {
            //剪贴板管理工具类
            ClipboardManager ClipboardManager = (ClipboardManager)activity.GetSystemService(Context.ClipboardService);
            // Sets the clipboard content to plain text through the ClipboardManager system
            // service.
            ClipboardManager.Text = text;
        }
        /// <summary>
        /// 在线程中下载广告文件并设置
        /// </summary>
        public static void Of_DownLoadAdImg()
        {
            // The 2-second pause delays the network check after start-up; the method blocks, so it
            // is meant to run on a background thread.
            Thread.Sleep(2000);
            string Ver = "";
            // The stored ad version is sent to the server, and a fixed default is used when none
            // has been saved yet.
            Ver = MysysSet.of_GetMySysSet("ad", "ver", "");
            if (string.IsNullOrEmpty(Ver))
            {
                Ver = "20080808";
            }
            string driverno = "";
            // Without a saved "app"/"id" value the update check is skipped entirely.
            driverno = MysysSet.of_GetMySysSet("app", "id", "");
            if (string.IsNullOrEmpty(driverno))
            {
                return;
            }
            // The request carries the app name "adapp" and the current version inside a JSON
            // array, together with the local time and the device ID.
            string ServerApp = "[{'appname':'adapp','ver':'" + Ver + "'}]";
            string actualdata = "";
            string data = string.Format("action=of_getupdatefiles&json={0}&date={1}&driverno={2}",
                ServerApp, DateTime.Now.ToString(), driverno);
            // The servers are tried in appDomain order, and each one gets "login4/get.ashx"
            // appended.
            foreach (var adItem in appDomain)
            {
                actualdata = Tools.HttpPost(string.Format("{0}login4/get.ashx", adItem), data);//向服务器发送获取最新版本的请求
                // The loop stops at the first reply that is non-empty and does not start with
                // "-1"; if every server fails, actualdata keeps the last server's reply.
                if (!string.IsNullOrEmpty(actualdata) && actualdata.IndexOf("-1") != 0) break;
            }
            // An "ok" reply, in any letter case, means the stored ad is current.
            if (actualdata.ToLower() == "ok")//已更新
            {
                return;
            }
            if (actualdata.StartsWith("-1"))//表示出错
            {
                return;
            }
            System.Data.DataTable dt = new System.Data.DataTable();
            // Any other reply is treated as JSON for a table; a null table ends the check.
            dt = JsonHelper.JsonToDataTable(actualdata);
            if (dt == null)
            {
                return;
            }
            if (dt.Rows.Count > 0)
            {
                // Only the last row is used when the server returns several.
                int cRow = dt.Rows.Count - 1;
                string isall = dt.Rows[cRow]["isall"].ToString();
                string memo = dt.Rows[cRow]["memo"].ToString();
                string filepath = appFolder + "splashscreen/";
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                DirectoryInfo thisFolder = new DirectoryInfo(filepath);
                if (!thisFolder.Exists)
                {
                    Directory.CreateDirectory(filepath);
                    DirectoryInfo folder = new DirectoryInfo(filepath);
                    folder.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                }
                string servername = "";
                string filename = "";
                string guid = "";
                string itemname = "";
                string ver = "";
                string HttpURL = "";
                try
                {
                    // Reading a missing column throws, and the catch logs the raw reply and stops
                    // before any setting is changed.
                    servername = dt.Rows[cRow]["servername"].ToString();//文件名
                    filename = dt.Rows[cRow]["filename"].ToString();//文件名
                    guid = dt.Rows[cRow]["guid"].ToString();//GUID编码
                    itemname = dt.Rows[cRow]["itemname"].ToString();
                    ver = dt.Rows[cRow]["ver"].ToString();
                    HttpURL = dt.Rows[cRow]["httpurl"].ToString();
                    isall = dt.Rows[cRow]["isall"].ToString();
                    MysysSet.of_SetMySysSet("ad", "msg", memo);
                }
                catch (System.Exception ex)
                {
                    Log("远程服务器返回错误数据", "返回数据:" + actualdata + " 错误详情：" + ex.Message);
                    return;
                }

                if (!string.IsNullOrEmpty(HttpURL))
                {
                    // A reply whose version equals the stored one means nothing new to fetch.
                    if (ver == Ver)
                    {
                        return;
                    }
                    // If the file is already on disk, only the settings are updated and nothing is
                    // downloaded again.
                    if (System.IO.File.Exists(filepath + filename))
                    {
                        MysysSet.of_SetMySysSet("ad", "filename", filename);
                        MysysSet.of_SetMySysSet("ad", "ver", ver);
                        MysysSet.of_SetMySysSet("ad", "msg", memo);
                        return;
                    }
                    bool flagUpdate = false;
                    // The download URL is httpurl with filename appended, so the server's httpurl
                    // value must end in a separator. The ad settings are written only after a
                    // successful download, so a failed download keeps the old version recorded and
                    // the next run tries again.
                    flagUpdate = DownloadFile(HttpURL + filename, filepath + filename);
                    if (flagUpdate)
                    {
                        MysysSet.of_SetMySysSet("ad", "filename", filename);
                        MysysSet.of_SetMySysSet("ad", "ver", ver);
                        MysysSet.of_SetMySysSet("ad", "msg", memo);
                        return;
                    }
                }
            }
            else
            {
                return;
            }
            return;
        }

        /// <summary>      
        /// 通过HttpWebRequest下载网页/文件，返回true则下载成功，false则下载失败      
        /// </summary>      
        /// <param name="URL"></param>      
        /// <param name="fileName"></param>      
        /// <returns></returns>       
        public static bool DownloadFile(string URL, string fileName)
        {
            Stream so = null;
            try
            {
                float value = 0;//下载进度值
                // Streams the response to fileName in 1 KB chunks and returns true once the stream
                // ends; any exception logs the error, removes the partial file and returns false.
                HttpWebRequest Myrq = (HttpWebRequest)WebRequest.Create(URL);  //HttpWebRequest类用于发送和接收HTTP数据      
                HttpWebResponse myrp = (HttpWebResponse)Myrq.GetResponse();
                long totalBytes = myrp.ContentLength; //文件大小     
                Stream st = myrp.GetResponseStream();   //用来传输数据     
                // FileMode.Create overwrites an existing file at that path.
                so = new FileStream(fileName, FileMode.Create);
                long totalDownloadedByte = 0;
                byte[] by = new byte[1024]; //缓冲区，读取客户端的byte[]          
                int osize = st.Read(by, 0, by.Length); //第一次读取Socket，失败则返回零           
                // A Read that returns 0 marks the end of the response body and ends the loop.
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);//往文件写入byte            
                    osize = st.Read(by, 0, (int)by.Length); //不断的读取Socket，失败则返回零 
                    //用于计算下载进度
                    value = ((float)totalDownloadedByte / (float)totalBytes) * 100;
                }
                so.Close();
                st.Close();
                myrp.Close();
                Myrq.Abort();
                return true;
            }
            catch (System.Exception errormsg)
            {
                Log("DownloadFileError", errormsg.Message);
                // The partial file is deleted only if the output stream was opened, so a failure
                // before any file was created leaves the disk untouched.
                if (so != null)
                {
                    try
                    {
                        so.Close();
                        File.Delete(fileName);
                    }
                    catch { }
                }
                return false;
            }
        }

        //将DataTable某列拼接成字符串，默认用“,”分割
        public static string DataTableColumnsToString(DataTable datatable, string Columns, string SpaceStr = ",", string FormatStr = "")
        {
            // An empty or null table yields FormatStr twice. With the default empty FormatStr this
            // is "", and with FormatStr "'" it is "''", an empty quoted value.
            if (datatable == null) return FormatStr + FormatStr;

            if (datatable.Rows.Count <= 0) return FormatStr + FormatStr;

            string all = "";
            try
            {
                for (int j = 0; j < datatable.Rows.Count; j++)
                {
                    // Each trimmed cell is wrapped in FormatStr and followed by SpaceStr. For
                    // example, rows "a" and "b" with FormatStr "'" build "'a','b',", and the
                    // trailing separator is cut on the next step.
                    all += FormatStr + datatable.Rows[j][Columns].ToString().Trim() + FormatStr + SpaceStr;
                }
                // Removes exactly one trailing SpaceStr, so multi-character separators are
                // handled; a missing column throws and the catch returns the empty form.
                all = all.Substring(0, all.Length - SpaceStr.Length);
                return all;
            }
            catch
            {
                return FormatStr + FormatStr;
            }
        }
        //将集合拼接成字符串--长的拼接
        public static string ListToSqlString(List<string> list)
        {
            // Builds a quoted, comma-separated list for an SQL IN clause. Single quotes inside
            // items are doubled, so ["x", "it's"] gives 'x','it''s'.
            StringBuilder sb = new StringBuilder();
            foreach (string item in list)
                sb.Append(string.Format("'{0}',", item?.Replace("'", "''")));
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        //将集合拼接成字符串--长的拼接
        public static string ListToSqlString(string[] list)
        {
            // Same as the List overload; an empty array returns an empty string.
            StringBuilder sb = new StringBuilder();
            foreach (string item in list)
                sb.Append(string.Format("'{0}',", item?.Replace("'", "''")));
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        /// <summary>
        /// 根据Dp大小转换为Px大小
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dpValue"></param>
        /// <returns></returns>
        public static int dp2px(Context context, float dpValue)
        {
            // The +0.5 rounds the result for positive values. For example, at density 2.75, 10 dp
            // gives 27.5 + 0.5 = 28 px.
            float scale = context.Resources.DisplayMetrics.Density;
            return (int)(dpValue * scale + 0.5f);
        }
        /// <summary>
        /// 根据Px大小转换为Dp大小
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pxValue"></param>
        /// <returns></returns>
        public static int px2dp(Context context, float pxValue)
        {
            // Inverse of dp2px with the same rounding: at density 2.75, 100 px gives 36.36 + 0.5,
            // truncated to 36 dp.
            float scale = context.Resources.DisplayMetrics.Density;
            return (int)(pxValue / scale + 0.5f);
        }
        //执行sql语句  返回DataTable
        public static DataTable ExecServerSql(string sql)
        {
            // Passes the SQL text unchanged to n_findby_From and returns the table from its
            // ExecuteDataTable, so callers must build the SQL themselves, for example with
            // ListToSqlString.
            n_findby_From s = new n_findby_From();
            s.SetSQL(sql);
            DataTable dt = new DataTable();
            dt = s.ExecuteDataTable();
            return dt;
        }
        //执行sql语句  返回第一行第一列的值
        public static string ExecServerSqlStr(string sql)
        {
            n_findby_From s = new n_findby_From();
            s.SetSQL(sql);
            DataTable dt = new DataTable();
            dt = s.ExecuteDataTable();
            // Returns null when there is no table or no rows; otherwise the first cell as text,
            // where a database null becomes an empty string.
            if (dt == null || dt.Rows.Count == 0) return null;
            return dt.Rows[0][0]?.ToString();
        }

        /// <summary>
        /// 获取字符串的长度   
        /// </summary>
        public static int StrLength(string inputString)
        {
            // ASCIIEncoding turns every non-ASCII character into '?' (byte 63), which is counted
            // as two columns; a real '?' is therefore also counted as two. For example, "ab中"
            // gives 1 + 1 + 2 = 4.
            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
            int tempLen = 0;
            byte[] s = ascii.GetBytes(inputString);
            for (int i = 0; i < s.Length; i++)
            {
                if ((int)s[i] == 63)
                    tempLen += 2;
                else
                    tempLen += 1;
            }
            return tempLen;
        }
        /// <summary>
        /// ---获取前字符串中文的长度实际字符串
        /// </summary>
        public static string StrLengthGB(string inputString, int length)
        {
            // Counts columns as StrLength does and stops at the first character that makes the
            // total reach the limit. That character is excluded, so the result is always narrower
            // than length.
            System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
            int tempLen = 0;
            int nums = 0;
            byte[] s = ascii.GetBytes(inputString);
            for (int i = 0; i < s.Length; i++)
            {
                if ((int)s[i] == 63)
                {
                    tempLen += 2;
                    nums++;
                }
                else
                {
                    tempLen += 1;
                    nums++;
                }
                if (tempLen >= length)
                {
                    // For example, "ab中d" with length 3: a gives 1, b gives 2, 中 gives 4 ≥ 3 with
                    // nums 3, so "ab" is returned. With length 1 the first character already
                    // reaches the limit and the result is "".
                    return inputString.Substring(0, nums - 1);
                }
            }
            return inputString;
        }

        /// <summary>
        /// 右补齐---对中文
        /// </summary>
        /// <param name="str"></param>
        /// <param name="totalWidth"></param>
        /// <param name="paddingChar"></param>
        /// <returns></returns>
        public static string PadRight(string str, int totalWidth, char paddingChar)
        {
            // All spaces are removed first, including spaces inside the text, so padded columns
            // never contain the original spacing.
            str = str.Replace(" ", "");//
            if (Tools.StrLength(str) > totalWidth && Tools.StrLength(str) > str.Length)
            {
                // Too-wide text that contains wide characters is trimmed one character at a time
                // by recursion. For example, "中文字" (width 6) with totalWidth 4 becomes "中文", whose
                // width of 4 then falls through to the padding branch.
                return PadRight(str.Substring(0, str.Length - 1), totalWidth, paddingChar);
            }
            else if (Tools.StrLength(str) == str.Length)
            {
                // Pure ASCII text is padded by character count; String.PadRight never truncates,
                // so ASCII text longer than totalWidth is returned unchanged.
                return str.PadRight(totalWidth, paddingChar);
            }
            else
            {
                // Each wide character takes one extra column, so the padding target is reduced by
                // that surplus. For example, "中文a" has width 5 and length 3, so subLen is 2, it is
                // padded to 6 characters, and the printed width is 8.
                int subLen = Tools.StrLength(str) - str.Length;
                return str.PadRight(totalWidth - subLen, paddingChar);
            }
        }

        /// <summary>
        /// 左补齐---对中文
        /// </summary>
        /// <param name="str"></param>
        /// <param name="totalWidth"></param>
        /// <param name="paddingChar"></param>
        /// <returns></returns>
        public static string PadLeft(string str, int totalWidth, char paddingChar)
        {
            // Mirrors the padding branches of PadRight, but spaces are kept and over-long text is
            // never trimmed.
            if (Tools.StrLength(str) == str.Length)
            {
                return str.PadLeft(totalWidth, paddingChar);
            }
            else
            {
                int subLen = Tools.StrLength(str) - str.Length;
                return str.PadLeft(totalWidth - subLen, paddingChar);
            }
        }

        /// <summary>
        /// URLEncode 编码---设为public
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UrlEncode(string str)
        {
            // Percent-encodes every UTF-8 byte in lower-case hex, including letters and digits, so
            // "a" becomes "%61" and each three-byte character becomes nine characters.
            StringBuilder sb = new StringBuilder();
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str); //默认是System.Text.Encoding.Default.GetBytes(str)
            for (int i = 0; i < byStr.Length; i++)
            {
                sb.Append(@"%" + byStr[i].ToString("x2"));
            }

            return (sb.ToString());
        }

        /// <summary>
        /// 解码
        /// </summary>
        /// <param name="strUrl"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string UrlDecode(string strUrl, System.Text.Encoding encoding)
        {
            // Uri.UnescapeDataString decodes %XX sequences as UTF-8 and leaves '+' as it is,
            // regardless of the encoding argument.
            return System.Uri.UnescapeDataString(strUrl);
        }

        /// <summary>
        /// return Type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public static Type Typen(string typeName)
        {
            // Searches the loaded assemblies in two passes and returns null when neither pass
            // finds a match.
            Type type = null;

            // 遍历所有程序集查找
            var byAssembly = AppDomain.CurrentDomain.GetAssemblies();
            int byAssemblyList = byAssembly.Length;

            for (int idex = 0; idex < byAssemblyList; idex++)
            {
                // The first pass matches namespace-qualified names through Assembly.GetType and
                // returns the first assembly that knows the name.
                type = byAssembly[idex].GetType(typeName);
                if (type != null)
                    return type;
            }

            for (int idex = 0; idex < byAssemblyList; idex++)
            {
                // The second pass compares only the short Name of every type, so an unqualified
                // name returns the first type with that name in assembly load order.
                Type[] types = byAssembly[idex].GetTypes();
                int typeslength = types.Length;
                for (int i = 0; i < typeslength; i++)
                {
                    if (types[i].Name.Equals(typeName))
                    {
                        return types[i];
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// 通过传进来的图片名称返回当前资源ID  主要用于事件图片显示
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static int GetResourceID(Activity activity, string imageName)
        {
            Context contetx = activity.BaseContext;
            // Looks the name up only among mipmap resources; GetIdentifier returns 0 when no such
            // resource exists.
            int ResourceId = activity.Resources.GetIdentifier(imageName, "mipmap", contetx.PackageName);
            return ResourceId;
        }

        /// <summary>
        /// 是否是DeBug模式
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsDebug = false; //受教练机影响Tools.IsApkInDebug(this);无法做到调试中隐藏功能的目的
        /// <summary>
        /// Reads the Debuggable flag from the application's manifest info, so this reflects how the
        /// APK was built rather than whether a debugger is attached. The IsDebug field above is a
        /// separate value that this method does not update.
        /// </summary>
        public static bool IsApkInDebug(Context context)
        {
            try
            {
                var info = context.ApplicationInfo;
                return (info.Flags & ApplicationInfoFlags.Debuggable) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 震动，milliseconds可以理解为震动的时长，单位是毫秒
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="milliseconds"></param>
        public static void GetVibrator(Activity activity, int milliseconds)
        {
            // A null activity is ignored; the duration is then clamped to the range 50–1500 ms, so
            // 3000 becomes 1500 and 10 becomes 50.
            if (activity == null) return;
            var vibrator = (Vibrator)activity.GetSystemService(Context.VibratorService);
            long[] l = { 100, 400, 100, 400 };

            if (milliseconds > (1000 + 500)) milliseconds = (1000 + 500);
            if (milliseconds < 50) milliseconds = 50;

            // The worker thread vibrates, sleeps for the same duration and then cancels, so the
            // calling thread is never blocked.
            new Thread(() =>
            {
                vibrator.Vibrate(milliseconds); //震动时长，
                Thread.Sleep(milliseconds);
                vibrator.Cancel();
            }).Start();
        }

        /// <summary>
        /// 震动
        /// false为短震动，true为长震动
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="isLong"></param>
        public static void GetVibrator(Activity activity, bool isLong = false)
        {
            if (activity == null) return;
            // A long vibration lasts 1000 ms and a short one 50 ms, the lower bound of the clamp.
            if (isLong) GetVibrator(activity, 1000); else GetVibrator(activity, 50);
        }

        #region 打印相关函数
        //使用安卓自带打印图片---来自调用者
        public static void doPrintPicture(WebActivity activity, string fileName)
        {
            // Prints an image by loading it into a new off-screen WebView that is sized to the
            // page and handing that view's print adapter to the system print dialog.
            PrintManager printManager = (Android.Print.PrintManager)activity.GetSystemService(Context.PrintService);

            // File access and universal file-URL access are enabled so that a local path in
            // fileName can be loaded from a page with no base URL.
            Android.Webkit.WebView webview = new Android.Webkit.WebView(activity);
            WebSettings webSetting = webview.Settings;
            webSetting.AllowUniversalAccessFromFileURLs = true;
            webSetting.AllowFileAccess = true;
            webSetting.AllowFileAccessFromFileURLs = true;
            webSetting.JavaScriptEnabled = true;
            webSetting.DefaultTextEncodingName = "utf-8";
            webSetting.DomStorageEnabled = true;
            webSetting.BlockNetworkImage = false;
            //允许http和https交互
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                // MixedContentMode exists only from API 21, hence the version check.
                webSetting.MixedContentMode = Android.Webkit.MixedContentHandling.AlwaysAllow;
            }
            // The view uses WebActivity's own WebViewClient, tied to the calling activity.
            webview.SetWebViewClient(new WebActivity.CustWebViewClient(activity));
            //支持响应meta的viewport属性
            webview.Settings.UseWideViewPort = true;
            //支持缩放并且和viewport一起工作，屏幕大小自适应
            webview.Settings.LoadWithOverviewMode = true;
            webview.ClearCache(true);

            // fileName is inserted as-is into the img src attribute, so it must be a URL or path
            // the WebView can load. The margin-reset CSS and the 100% size make the image fill the
            // page.
            webview.LoadDataWithBaseURL(null, "<html><head><style type='text/css'>*{margin:0;padding:0}</style></head><body style='width:100%;height:100%;'><img src='" + fileName + "' style='width:100%;height:100%'></html></body>", "text/html", "UTF-8", null);
            webview.SetPadding(0, 0, 0, 0);

            PrintDocumentAdapter adpter = null;
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                // On API 21 and above the overload that takes a document name is required; older
                // versions use the parameterless one.
                adpter = webview.CreatePrintDocumentAdapter("test");
            }
            else
            {
                adpter = webview.CreatePrintDocumentAdapter();
            }
            // The job name is fixed, and a null attributes argument lets the print dialog choose
            // paper and layout.
            printManager.Print("jobName", adpter, null);
        }
        //使用安卓自带打印HTML页面---来自调用者
        public static void doPrintHTML(WebActivity activity)
        {
            //创建一个PrintManager
            PrintManager printManager = (Android.Print.PrintManager)activity.GetSystemService(Context.PrintService);
            //创建一个打印适配器，webView 提供了createPrintDocumentAdapter方法
            PrintDocumentAdapter printDocumentAdapter = activity.ActiveWebView.CreatePrintDocumentAdapter("printName");
            //开始打印，两个参数，一个是stringjobName：打印任务名，一个是适配器，第三个是设置，第三个可有可无
            printManager.Print("jobName", printDocumentAdapter, null);
        }
        //使用安卓自带打印PDF文件---来自调用者
        public static string doPrintPdf(WebActivity activity, string fullFileName)
        {
            string pdfFileName = "";
            // Sources with a .pdf extension keep their file name, in any letter case; others get a
            // time-of-day name of the form HHmmss plus a fixed suffix, so two calls in the same
            // second share a name.
            if (!System.IO.Path.GetExtension(fullFileName).ToLower().EndsWith("pdf"))
            {
                pdfFileName = DateTime.Now.ToString("HHmmss") + "_quavilio.pdf";//返回文件名称
            }
            else
            {
                pdfFileName = Path.GetFileName(fullFileName);
            }
            // Sources starting with "http" are downloaded to a dated folder under
            // appFolder/down/QuaviLio and then printed from that local copy.
            if (fullFileName.ToLower().StartsWith("http"))
            {
                string strFolder = appFolder + "down/QuaviLio/" + DateTime.Now.ToString("yyyy-MM-dd") + "/";
                if (!Directory.Exists(strFolder))
                {
                    Directory.CreateDirectory(strFolder);
                }
                string httpFile = fullFileName;
                string locFile = System.IO.Path.Combine(strFolder, pdfFileName);
                // An existing file with the same name in today's folder is reused without
                // downloading again.
                if (!File.Exists(locFile))
                {
                    bool bl = Tools.DownloadFile(httpFile, locFile);
                    if (!bl)
                    {
                        return "打印文件下载失败";
                    }
                }
                fullFileName = locFile;
            }
            // The whole file is read into memory and wrapped in a MemoryStream, so the print
            // service does not depend on the file staying open.
            FileStream fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bts = new byte[fileStream.Length];
            fileStream.Read(bts, 0, bts.Length);
            fileStream.Close();
            System.IO.Stream stream = new System.IO.MemoryStream(bts);
            // Returns "OK" once the stream has been handed to the PDF print service, and the
            // download-failure message only when the download fails.
            PDFPrintingSample.PrintService printService = new PDFPrintingSample.PrintService(activity);
            printService.Print(stream, pdfFileName);
            return "OK";
        }
        //返回流
        public static System.IO.Stream compressBitmap(string filename, int flag = 90, int maxkb = 1024)
        {
            // Decodes the image at full size and compresses it to JPEG at quality flag; the
            // resulting MemoryStream's position is left at the end of the data, so a reader must
            // rewind it first.
            Android.Graphics.Bitmap bitmap = null;
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            bitmap = Android.Graphics.BitmapFactory.DecodeFile(filename);
            System.IO.Stream outputStream = new System.IO.MemoryStream();
            MemoryStream memoryStream = new MemoryStream();
            // A false from Compress throws, so the caller gets an exception instead of an empty
            // stream.
            if (bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, flag, outputStream))
            {
                bitmap.Dispose();
                // maxkb is in kilobytes, so the default 1024 means 1,048,576 bytes.
                if (outputStream.Length > maxkb * 1024)
                {
                    if (flag <= 10)
                    {
                        //强制返回
                        return outputStream;
                    }
                    // Each retry decodes the file again and lowers quality by 10: 90, 80 and so on
                    // down to 10. The stream from the quality-10 attempt is returned even if it is
                    // still too large.
                    return compressBitmap(filename, flag - 10, maxkb);
                }
                return outputStream;
            }
            else
            {
                throw new System.Exception("压缩图片失败");
            }
        }
        #endregion


        //--------------------------------------------------------
        /// <summary>
        /// 根据宽高压缩图片
        /// </summary>
        /// <param name="imagePath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private Android.Graphics.Bitmap getImageThumbnail(string imagePath, int width, int height)
        {
            // Decodes in two passes: the first pass reads only the dimensions, and the second
            // decodes with a sample size before ExtractThumbnail crops the result to exactly width
            // × height.
            Android.Graphics.Bitmap bitmap = null;
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // 获取这个图片的宽和高，注意此处的bitmap为null
            bitmap = Android.Graphics.BitmapFactory.DecodeFile(imagePath, options);
            options.InJustDecodeBounds = false; // 设为 false
            // 计算缩放比
            int h = options.OutHeight;
            int w = options.OutWidth;
            // The sample size is the smaller of the two integer ratios. For example, 4000×3000
            // scaled to 100×200 gives 40 and 15, so 15 is used and the decoded image stays at
            // least as large as the target in both directions.
            int beWidth = w / width;
            int beHeight = h / height;
            int be = 1;
            if (beWidth < beHeight)
            {
                be = beWidth;
            }
            else
            {
                be = beHeight;
            }
            // A target larger than the source makes a ratio 0, and it is raised to 1, meaning no
            // subsampling.
            if (be <= 0)
            {
                be = 1;
            }
            options.InSampleSize = be;
            // 重新读入图片，读取缩放后的bitmap，注意这次要把options.inJustDecodeBounds 设为 false
            bitmap = Android.Graphics.BitmapFactory.DecodeFile(imagePath, options);
            // 利用ThumbnailUtils来创建缩略图，这里要指定要缩放哪个Bitmap对象
            bitmap = Android.Media.ThumbnailUtils.ExtractThumbnail(bitmap, width, height, Android.Media.ThumnailExtractOptions.RecycleInput);
            // RecycleInput lets ExtractThumbnail release the decoded bitmap once the thumbnail has
            // been made, so only the returned bitmap remains valid.
            return bitmap;
        }
        /// <summary>
        /// Root folder for the logs, splash-screen images and print downloads; it ends with "/" so
        /// callers append sub-paths directly.
        /// </summary>
        public static string appFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/app/";
        /// <summary>
        /// Server base addresses tried in order by Of_DownLoadAdImg; each must end with "/" because
        /// the endpoint path is appended directly.
        /// </summary>
        public static readonly string[] appDomain = new string[] { "http://app1.example/ywpost/", "http://im2.example/ywpost/", "http://im3.example/ywpost/" };

        public static bool IsTvDevice(Activity activity)
        {
            // A device counts as a TV only when UiModeManager reports the television UI mode at
            // the moment of the call.
            var uiMode = (UiModeManager)activity.GetSystemService(Context.UiModeService);
            if (uiMode.CurrentModeType == UiMode.TypeTelevision)
                return true;
            return false;
        }
    }
}
