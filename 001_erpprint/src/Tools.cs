/*
 * Static helpers for the Android client: runtime permission checks, device identification, simple
 * HTTP GET and POST over HttpWebRequest, file logging, folder cleanup, SQL text building,
 * width-aware padding for mixed narrow and wide text, and unit conversion. HttpPost and HttpGet
 * report failures as text starting with "-1," instead of throwing. Of_DownLoadAdImg relies on that
 * prefix when it walks appDomain in order and then fetches the splash image through DownloadFile.
 * Persistent values go through baseclass.MysysSet under section/key pairs such as "app"/"id" and
 * "ad"/"ver". StrLength supplies the character-width rule used by StrLengthGB, PadRight and
 * PadLeft.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json;
using System.Net;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Android.Views.InputMethods;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Content.PM;
using Android.Net.Wifi;
using baseclass;

namespace erp.print
{
    class Tools
    {
        public const string AppID = "padbarcode";
        /// <summary>
        /// This is the root for Tools.Log folders and the parent of the splash-screen folder. The
        /// trailing slash matters because paths are built by plain concatenation.
        /// </summary>
        public const string appFolder = "/sdcard/erp/stor/";

        public static DateTime LoginDate;

        /// <summary>
        /// 多域名，因为域名被封，导致全军覆没！
        /// </summary>
        public static readonly string[] appDomain = {
            "http://app1.example/ywpost/", 
            "http://app2.example/ywpost/",
            "http://app3.example/ywpost/" };

        /// <summary>
        /// 获得16位GUID
        /// </summary>
        /// <returns></returns>
        public static string GuidTo16String()
        {
            // The product starts at 1 and is multiplied by (byte + 1) for each of the 16 GUID
            // bytes, so a zero byte never zeroes it. In the default unchecked context the long
            // wraps on overflow instead of throwing.
            long i = 1;

            foreach (byte b in Guid.NewGuid().ToByteArray())
            {
                i *= ((int)b + 1);
            }

            // Subtracting the current tick count mixes in the time. "{0:x}" prints lowercase hex
            // without leading zeros, and a negative value prints as its 16-digit two's-complement
            // form, so the text is at most 16 characters long.
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        /// <summary>
        /// 获得8位GUID
        /// </summary>
        /// <returns></returns>
        public static long GuidToLongID()
        {
            byte[] buffer = Guid.NewGuid().ToByteArray();

            // Takes the first 8 of the GUID's 16 bytes as an Int64, so the value can be negative.
            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>
        /// 检查并申请权限
        /// </summary>
        /// <param name="activity"></param>
        /// <returns>false,没有权限！true,有权限，可放心访问</returns>
        public static bool CheckPermission(Activity activity)
        {
            // Returns true at once when all six permissions are granted: storage write and read,
            // phone state, camera, and fine and coarse location. A single missing one leads to the
            // request path.
            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadPhoneState) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted)
            {
                // ShouldShowRequestPermissionRationale is true for a permission the user declined
                // earlier without asking not to be asked again. In that case a notice dialog is
                // shown before the request.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.WriteExternalStorage)
                    || ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.ReadExternalStorage)
                    || ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.ReadPhoneState)
                    || ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.Camera)
                    || ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.AccessFineLocation)
                    || ActivityCompat.ShouldShowRequestPermissionRationale(activity, Manifest.Permission.AccessCoarseLocation))
                {
                    //给用户看的解释
                    try
                    {
                        // Any failure while building or showing the notice is ignored, and the
                        // permission request still runs afterwards.
                        AlertDialog.Builder alertDialog = new AlertDialog.Builder(activity.ApplicationContext);
                        alertDialog.SetTitle("提示：");
                        alertDialog.SetMessage("请开通相关权限，否则无法正常使用本应用！");
                        alertDialog.SetNegativeButton("确定", delegate
                        {
                            return;
                        });
                        alertDialog.Show();
                    }
                    catch
                    {

                    }
                }
                // 直接请求权限
                ActivityCompat.RequestPermissions(activity, new string[]{
                    Manifest.Permission.WriteExternalStorage,
                    Manifest.Permission.ReadExternalStorage,
                    Manifest.Permission.ReadPhoneState,
                    Manifest.Permission.Camera,
                    Manifest.Permission.AccessFineLocation,
                    Manifest.Permission.AccessCoarseLocation
                }, 10);
            }
            else
            {
                return true;//有权限，可放心访问
            }
            // RequestPermissions is asynchronous, and the user's answer arrives later in the
            // activity's OnRequestPermissionsResult with request code 10. This second check
            // therefore usually still sees the old state and returns false, so callers learn the
            // outcome from that callback.
            if (ContextCompat.CheckSelfPermission(activity, Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.ReadPhoneState) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted
                || ContextCompat.CheckSelfPermission(activity, Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted
                )
            {
                return false;
            }
            else
            {
                return true;//有权限，可放心访问
            }
        }

        /// <summary>
        /// 自杀退出程序
        /// </summary>
        /// <param name="context"></param>
        public static void EXIT(Activity context)
        {
            // Finishes the activity, waits 100 ms, starts the home screen as a new task, and then
            // kills this process from a separate thread. Code that follows the call in the caller
            // may not get to run.
            context.Finish();
            System.Threading.Thread.Sleep(100);
            ContextWrapper c = new ContextWrapper(context);
            Intent intent = new Intent("android.intent.action.MAIN");
            intent.AddCategory("android.intent.category.HOME");
            intent.SetFlags(ActivityFlags.NewTask);
            c.StartActivity(intent);
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // KillProcess on the app's own pid ends the whole process, including other threads
                // and pending work.
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            })).Start();//延时100毫秒杀死进程
        }

        /// <summary>
        /// Cache for DeviceID; it stays null until a read finds a non-empty stored value.
        /// </summary>
        private static string _deviceId = null;
        public static string DeviceID
        {
            get
            {
                // The "app"/"id" setting is read again on each access while the cache is null or
                // empty. An id stored after startup is therefore picked up on the next read.
                if (string.IsNullOrEmpty(_deviceId))
                {
                    _deviceId = baseclass.MysysSet.of_GetMySysSet("app", "id");
                }
                return _deviceId;
            }
        }

        /// <summary>
        /// 获取用户PDA序列号
        /// </summary>
        /// <param name="activity"></param>
        /// <returns>00001234567890</returns>
        public static string GetMEID(Activity activity)
        {
            string MEID = "";
            {
                TelephonyManager phoneManager = (TelephonyManager)activity.GetSystemService(Context.TelephonyService);
                WifiManager wifiManager = (WifiManager)activity.GetSystemService(Context.WifiService);
                // Reading Imei needs the phone-state permission that CheckPermission requests.
                // Nothing here catches an exception from this platform call.
                MEID = phoneManager.Imei;
                if (!string.IsNullOrEmpty(MEID))
                {
                    // Rejects placeholder IMEIs made of one repeated character, such as
                    // "000000000000000". The first character is remembered, and any character that
                    // differs from it clears IsSame.
                    bool IsSame = true;
                    char CHAR = '0';
                    int j = 0;
                    foreach (char Chr in MEID.ToCharArray())
                    {
                        if (j == 0)
                        {
                            CHAR = Chr;
                        }
                        if (Chr != CHAR)
                        {
                            IsSame = false;
                            break;
                        }
                        j++;
                    }
                    if (IsSame) { MEID = ""; }
                    if (MEID.Length <= 6) { MEID = ""; }//去掉<=6位，这是没有sim卡的机子
                }
                // When no usable IMEI is found, the fallback order is the Android ID, then the
                // Wi-Fi MAC, then the Bluetooth address. The first non-empty value is passed to
                // baseclass.DES.Md5_16.
                if (string.IsNullOrEmpty(MEID))
                {
                    string serial = "";
                    if (string.IsNullOrEmpty(serial))
                    {
                        serial = Android.Provider.Settings.Secure.GetString(activity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                    }
                    if (string.IsNullOrEmpty(serial))
                    {
                        serial = wifiManager.ConnectionInfo.MacAddress;
                    }
                    if (string.IsNullOrEmpty(serial))
                    {
                        serial = Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Address;
                    }
                    MEID = baseclass.DES.Md5_16(serial);
                }
                // Every result gets the "pda-" prefix, whether it came from the IMEI or from the
                // Md5_16 fallback.
                MEID = "pda-" + MEID;
            }
            return MEID;
        }

        /// <summary>
        /// 获得版本名字--V1.0.0
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string getVersionName(Android.Content.Context context)
        {
            try
            {
                PackageManager packageManager = context.PackageManager;
                PackageInfo packageInfo;
                // Flags 0 request only basic package data, which is enough for VersionName. A
                // lookup failure is written through Tools.Log and yields an empty string.
                packageInfo = packageManager.GetPackageInfo(context.PackageName, 0);
                String version = packageInfo.VersionName;
                return version;
            }
            catch (Exception ex)
            {
                Log("getVersionNameError", ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 获得版本号码--1008(用于判断)
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static int getVersionCode(Android.Content.Context context)
        {
            try
            {
                PackageManager packageManager = context.PackageManager;
                PackageInfo packageInfo;
                packageInfo = packageManager.GetPackageInfo(context.PackageName, 0);
                // VersionCode is the integer build number used for comparisons; -1 signals to
                // callers that the lookup failed.
                int version = packageInfo.VersionCode;
                return version;
            }
            catch (Exception ex)
            {
                Log("getVersionCodeError", ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 隐藏键盘
        /// </summary>
        /// <param name="activity"></param>
        public static void HideKeyboard(Activity activity)
        {
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            if (inputMethodManager != null)
            {
                // The decor view's window token covers the whole window, so the keyboard hides no
                // matter which view has focus. A missing InputMethodManager makes the call do
                // nothing.
                inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, 0);
            }
        }

        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="postUrl">Url地址</param>
        /// <param name="postData">post数据</param>
        /// <returns></returns>
        public static string HttpPost(string postUrl, string postData)
        {
            if (string.IsNullOrEmpty(postUrl)) return "";
            // URLs shorter than 8 characters are rejected with an empty string. This check also
            // keeps the Substring(0, 8) call below within range.
            if (postUrl.Length < 8) return "";
            if (postUrl.Substring(0, 7).ToLower() != "http://" && postUrl.Substring(0, 8).ToLower() != "https://")
            {
                postUrl = "http://" + postUrl;
            }
            System.IO.Stream outstream = null;
            System.IO.Stream instream = null;
            System.IO.StreamReader sr = null;
            System.Net.HttpWebResponse response = null;
            System.Net.HttpWebRequest request = null;
            Encoding encoding = Encoding.UTF8;
            // postData is sent as given, with no escaping. It is encoded outside the try, so a
            // null postData throws to the caller instead of returning "-1,".
            byte[] data = encoding.GetBytes(postData);
            // 准备请求...
            try
            {
                // 设置参数
                request = WebRequest.Create(postUrl) as HttpWebRequest;
                // A new CookieContainer for each call means no cookies carry over between
                // requests. Redirects are followed automatically.
                CookieContainer cookieContainer = new CookieContainer();
                request.CookieContainer = cookieContainer;
                request.AllowAutoRedirect = true;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                // Timeout is in milliseconds, so a server that takes more than one second to
                // answer makes GetResponse throw, and the result is "-1," plus the message.
                request.Timeout = 1000;
                outstream = request.GetRequestStream();
                outstream.Write(data, 0, data.Length);
                outstream.Close();
                //发送请求并获取相应回应数据
                response = request.GetResponse() as HttpWebResponse;
                //直到request.GetResponse()程序才开始向目标网页发送Post请求
                instream = response.GetResponseStream();
                // The reply is read as UTF-8 regardless of any charset in the response headers.
                sr = new System.IO.StreamReader(instream, encoding);
                //返回结果网页（html）代码
                string content = sr.ReadToEnd();
                string err = string.Empty;
                return content;
            }
            catch (System.Exception e)
            {
                // Every failure, such as DNS lookup, timeout, HTTP error status or a bad URL,
                // becomes "-1," followed by the exception message. Callers detect it by that
                // prefix.
                return "-1," + e.Message;
            }
        }

        /// <summary>
        /// 创建GET方式的HTTP请求
        /// </summary>
        /// <param name="url">请求的URL</param>
        /// <returns></returns>
        public static string HttpGet(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            if (url.Length < 8) return "";
            // Scheme handling and the 8-character minimum are the same as in HttpPost.
            if (url.Substring(0, 7).ToLower() != "http://" && url.Substring(0, 8).ToLower() != "https://")
            {
                url = "http://" + url;
            }
            try
            {
                System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                // GetResponse throws a WebException for 4xx and 5xx statuses, so those return
                // "-1," plus the message. The empty string at the end covers only other statuses
                // that are not 200.
                System.Net.HttpWebResponse rsp = (System.Net.HttpWebResponse)req.GetResponse();
                string encoding = string.Empty;
                if (rsp.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    System.IO.Stream stream = rsp.GetResponseStream();
                    System.IO.StreamReader sr = new System.IO.StreamReader(stream, Encoding.UTF8);
                    String temp = "";
                    String resut = "";
                    // Reads line by line and appends "\r\n" after each line. A non-empty body
                    // therefore ends with a line break, and plain "\n" endings become "\r\n".
                    while ((temp = sr.ReadLine()) != null)
                    {
                        resut = resut + temp + "\r\n";
                    }
                    return resut;
                }
                return "";
            }
            catch (Exception e)
            {
                return "-1," + e.Message;
            }
        }

        /// <summary>
        /// 判断是否连接到Internet网络
        /// </summary>
        /// <returns> true 连接，fail 没连接</returns>
        public static bool IsInternet()
        {
            try
            {
                // Success means a TCP connection to port 53 of a public DNS address could be
                // opened. The call blocks until the connect succeeds or fails, and any exception
                // counts as no internet.
                var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                var ip = System.Net.IPAddress.Parse("8.8.8.8");
                var point = new System.Net.IPEndPoint(ip, 53);
                socket.Connect(point);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 写日志文件到SD卡
        /// </summary>
        /// <param name="strText"></param>文本内容
        public static void Log(string fileName, string strText, string FolderName = "Log")
        {
            // With the defaults, Log("DownloadFileError", ...) writes to appFolder + "Log/" + the
            // yyyy-MM-dd date + "/DownloadFileError.txt". The first parameter names the file and
            // FolderName names the subfolder.
            string logFolder = appFolder + FolderName + "/" + DateTime.Now.ToString("yyyy-MM-dd") + "/";
            if (!System.IO.Directory.Exists(logFolder))
            {
                System.IO.Directory.CreateDirectory(logFolder);
            }
            string logfile = logFolder + fileName + ".txt";
            System.Text.StringBuilder b = new System.Text.StringBuilder();
            b.Append("Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n");
            b.Append("Message:" + strText + "\r\n");
            System.IO.StreamWriter sw = null;
            // Unlike Log.Write, there is no try/catch here, so an I/O error propagates to the
            // caller. This includes callers in this class that call Log from inside their own
            // catch blocks.
            if (!System.IO.File.Exists(logfile))
            {
                sw = System.IO.File.CreateText(logfile);
            }
            else
            {
                sw = System.IO.File.AppendText(logfile);
            }
            sw.WriteLine(b.ToString());
            sw.Close();
        }

        /// <summary>
        /// 删除文件和文件夹
        /// </summary>
        /// <param name="dir"></param>
        public static void DeleteFolder(string dir)
        {
            //先来删文件夹
            try
            {
                // Deletes the contents of dir but never dir itself. Files and folders whose names
                // start with "." are skipped.
                foreach (string fileSys in System.IO.Directory.GetFileSystemEntries(dir))
                {
                    //判断是否为文件
                    if (System.IO.File.Exists(fileSys))
                    {
                        if (!System.IO.Path.GetFileName(fileSys).StartsWith("."))
                        {
                            System.IO.FileInfo file = new System.IO.FileInfo(fileSys);
                            // The ReadOnly attribute is found by its text name and cleared so that
                            // File.Delete can remove the file.
                            if (file.Attributes.ToString().IndexOf("ReadOnly") != -1)
                                file.Attributes = System.IO.FileAttributes.Normal;
                            System.IO.File.Delete(fileSys);
                        }
                    }
                    //否则为文件夹
                    else
                    {
                        // Takes the name after the last slash, treating backslashes as slashes, so
                        // the dot-name rule applies to folders as it does to files.
                        string fileName = fileSys.Substring(fileSys.Replace('\\', '/').LastIndexOf('/') + 1);
                        if (!fileName.StartsWith("."))
                        {
                            System.IO.DirectoryInfo dirs = new System.IO.DirectoryInfo(fileSys);
                            //若存在下级子文件夹和文件
                            if (dirs.GetFileSystemInfos().Length != 0)
                            {
                                // Recursion runs first so the folder is empty for the
                                // non-recursive Directory.Delete. If the folder still holds
                                // dot-named entries, Delete throws, and the single outer catch
                                // ends the whole walk, leaving later entries in place.
                                DeleteFolder(dirs.FullName);
                            }
                            System.IO.Directory.Delete(fileSys);
                        }
                    }
                }
            }
            catch
            { }
        }

        public static string CompanyList { get; set; } = "";

        public static void ClipboardManager(Activity activity, string text)
        {
            Android.Text.ClipboardManager clipboard = (Android.Text.ClipboardManager)activity.GetSystemService(Context.ClipboardService);
            // Uses the legacy Android.Text.ClipboardManager; setting Text replaces the clipboard
            // content with plain text.
            clipboard.Text = text;
        }

        /// <summary>
        /// 本地获取启动广告图片
        /// </summary>
        public static void Of_DownLoadAdImg()
        {
            // Sleeps two seconds first, which blocks the calling thread for that time.
            System.Threading.Thread.Sleep(2000);
            string ver = baseclass.MysysSet.of_GetMySysSet("ad", "ver");
            if (string.IsNullOrEmpty(ver))
            {
                // When no ad version is stored, a fixed default version string is sent instead.
                ver = "20080808";
            }
            string driverno = baseclass.MysysSet.of_GetMySysSet("app", "id");
            // Without a stored device id (the same "app"/"id" key that DeviceID reads), no request
            // is made.
            if (string.IsNullOrEmpty(driverno)) { return; }
            string json = "[{'appname':'adapp','ver':'" + ver + "'}]";
            string Msg = "";
            string poststr = string.Format("action=of_getupdatefiles&json={0}&date={1}&driverno={2}", json, DateTime.Now.ToString(), driverno);
            // Tries each domain in appDomain order and stops at the first reply that is non-empty
            // and does not start with "-1". If every domain fails, Msg holds the last domain's
            // reply.
            foreach (var postdomain in appDomain)
            {
                Msg = HttpPost(string.Format("{0}login4/get.ashx", postdomain), poststr);
                if (!string.IsNullOrEmpty(Msg) && Msg.IndexOf("-1") != 0)
                {
                    break;
                }
            }
            // An "ok" reply, in any case, means there is nothing new. A reply that still starts
            // with "-1" means every domain failed.
            if (Msg.ToLower() == "ok")
            {
                return;
            }
            if (Msg.StartsWith("-1"))
            {
                return;
            }
            DataTable dt = new DataTable();
            // The reply is parsed as JSON rows, and only the last row is used.
            dt = JsonHelper.JsonToDataTable(Msg);
            if (dt == null) { return; }
            if (dt.Rows.Count > 0)
            {
                //这是多条的情况，只有一条，最后一条是广告
                int i = dt.Rows.Count - 1;
                string isall = dt.Rows[i]["isall"].ToString();
                string _Msg = dt.Rows[i]["memo"].ToString();
                // The splash-screen folder sits under appFolder and is created if it is missing.
                string folder = "/sdcard/erp/stor/splashscreen/";
                if (!System.IO.Directory.Exists(folder))
                {
                    System.IO.Directory.CreateDirectory(folder);
                }
                System.IO.DirectoryInfo ODirInfo = new System.IO.DirectoryInfo(folder);
                if (!ODirInfo.Exists)
                {
                    System.IO.Directory.CreateDirectory(folder);
                    System.IO.DirectoryInfo t = new System.IO.DirectoryInfo(folder);
                    t.Attributes = System.IO.FileAttributes.Normal & System.IO.FileAttributes.Directory;
                }

                string servername = ""; string filename = ""; string guid = ""; string itemname = ""; string newver = ""; string httpurl = "";
                // A missing column throws here; the raw reply is logged and the method stops. The
                // ad message is stored before the version check, so it is updated even when no
                // download follows.
                try
                {
                    servername = dt.Rows[i]["servername"].ToString();//服务器上的文件路径
                    filename = dt.Rows[i]["filename"].ToString();//文件名
                    guid = dt.Rows[i]["guid"].ToString();
                    itemname = dt.Rows[i]["itemname"].ToString();
                    newver = dt.Rows[i]["ver"].ToString();
                    httpurl = dt.Rows[i]["httpurl"].ToString();//远程http下载地址
                    isall = dt.Rows[i]["isall"].ToString();//是否新替换DB文件
                    baseclass.MysysSet.of_SetMySysSet("ad", "msg", _Msg);
                }
                catch (Exception ex)
                {
                    Log("远程服务器返回错误数据", "返回数据:" + Msg + " 错误详情：" + ex.Message);
                    return;
                }
                // The resolved file path must lie strictly inside the splash-screen folder. For
                // example, "../x.png" resolves to appFolder + "x.png", which is outside the
                // folder, and an empty filename resolves to the folder itself with the same
                // length. Both cases are logged and rejected.
                string folderFull = System.IO.Path.GetFullPath(folder);
                string localFull;
                try
                {
                    // GetFullPath throws on illegal path characters, and that case is also logged
                    // as bad server data.
                    localFull = System.IO.Path.GetFullPath(folder + filename);
                }
                catch (Exception ex)
                {
                    Log("远程服务器返回错误数据", "返回数据:" + Msg + " 错误详情：" + ex.Message);
                    return;
                }
                if (!localFull.StartsWith(folderFull, StringComparison.Ordinal) || localFull.Length <= folderFull.Length)
                {
                    Log("远程服务器返回错误数据", "返回数据:" + Msg + " 文件名无效：" + filename);
                    return;
                }
                // Only a non-empty httpurl leads to any file work; otherwise the method ends with
                // just the message stored.
                if (!string.IsNullOrEmpty(httpurl))
                {
                    // Equal versions mean the current ad is already in place.
                    if (newver == ver)
                    {
                        //当前已是最新了
                        return;
                    }
                    // When the file is already on disk, only the stored filename, version and
                    // message are updated, without downloading again.
                    if (System.IO.File.Exists(folder + filename))
                    {
                        baseclass.MysysSet.of_SetMySysSet("ad", "filename", filename);
                        baseclass.MysysSet.of_SetMySysSet("ad", "ver", newver);
                        baseclass.MysysSet.of_SetMySysSet("ad", "msg", _Msg);
                        return;
                    }
                    // The download URL is httpurl with filename appended, so httpurl has to end
                    // with a separator. A failed download leaves the stored version unchanged, so
                    // the next run tries again.
                    bool result = DownloadFile(httpurl + filename, folder + filename);
                    if (result)
                    {
                        baseclass.MysysSet.of_SetMySysSet("ad", "filename", filename);
                        baseclass.MysysSet.of_SetMySysSet("ad", "ver", newver);
                        baseclass.MysysSet.of_SetMySysSet("ad", "msg", _Msg);
                        return;
                    }
                    return;
                }
            }
            else
            {
                return;
            }
            return;
        }

        /// <summary>
        /// 下载资源文件
        /// </summary>
        /// <param name="URL">下载地址，远程</param>
        /// <param name="fileName">本地保存文件名</param>
        /// <returns></returns>
        public static bool DownloadFile(string URL, string fileName)
        {
            // Declared outside the try so the catch can close it and delete a partly written file.
            System.IO.Stream so = null;
            try
            {
                float myProgressPercentage = 0;
                System.Net.HttpWebRequest myHttpWebRequest = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(URL);
                System.Net.HttpWebResponse myHttpWebResponse = (System.Net.HttpWebResponse)myHttpWebRequest.GetResponse();
                // ContentLength is -1 when the server sends no length header; totalBytes only
                // feeds the progress value.
                long totalBytes = myHttpWebResponse.ContentLength; //根据响应Header里的ContentLength值，获取将要下载的文件大小。
                System.IO.Stream st = myHttpWebResponse.GetResponseStream();
                // FileMode.Create overwrites any existing file with the same name.
                so = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
                long totalDownloadedByte = 0;
                byte[] by = new byte[1024];
                // Copies in 1 KB chunks until Read returns 0 at the end of the stream.
                int osize = st.Read(by, 0, by.Length);
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, by.Length);
                    myProgressPercentage = (float)totalDownloadedByte / (float)totalBytes * 100;
                }
                so.Close();
                st.Close();
                myHttpWebResponse.Close();
                myHttpWebRequest.Abort();
                return true;
            }
            catch (Exception ex)
            {
                Log("DownloadFileError", ex.Message);
                // On failure the partial file is closed and deleted so a truncated image is not
                // kept. If the error happened before the file was opened, nothing is deleted.
                if (so != null)
                {
                    try
                    {
                        so.Close();
                        System.IO.File.Delete(fileName);
                    }
                    catch { }
                }
                return false;
            }
        }

        /// <summary>
        /// datatable 的列 拼接 为sql字符串
        /// </summary>
        /// <param name="datatable"></param>
        /// <param name="Columns">列</param>
        /// <param name="SpaceStr">分割符</param>
        /// <param name="FormatStr">格式化（Sql中：filed1,filed2,filed3）</param>
        /// <returns></returns>
        public static string DataTableColumnsToString(DataTable datatable, string Columns, string SpaceStr = ",", string FormatStr = "")
        {
            // A null or empty table returns FormatStr twice, for example "''" when FormatStr is
            // "'". Used inside an SQL IN list, that is a single empty value.
            if (datatable == null)
            {
                return FormatStr + FormatStr;
            }
            if (datatable.Rows.Count <= 0)
            {
                return FormatStr + FormatStr;
            }
            string str = "";
            try
            {
                for (int i = 0; i < datatable.Rows.Count; i++)
                {
                    // Each value is trimmed, wrapped in FormatStr and followed by SpaceStr. For
                    // example, rows "A " and "B" with FormatStr "'" give "'A','B'" once the
                    // trailing separator is cut.
                    str += FormatStr + datatable.Rows[i][Columns].ToString().Trim() + FormatStr + SpaceStr;
                }
                str = str.Substring(0, str.Length - SpaceStr.Length);
                return str;
            }
            catch
            {
                // A column name that does not exist throws inside the loop and gets the same
                // result as an empty table.
                return FormatStr + FormatStr;
            }
        }

        /// <summary>
        /// list转换为sql的in字符串
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ListToSqlString(List<string> list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in list)
            {
                // Each item is wrapped in single quotes with embedded quotes doubled, so ["a",
                // "b'c"] gives "'a','b''c'". A null item becomes "''", an empty list gives an
                // empty string, and a null list throws from foreach.
                sb.Append(string.Format("'{0}',", item?.Replace("'", "''")));
            }
            if (sb.Length > 0)
            {
                // Removes the comma after the last item.
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 数组转换为sql的in字符串
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ListToSqlString(string[] list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in list)
            {
                // Produces the same output as the List overload for the same items.
                sb.Append(string.Format("'{0}',", item?.Replace("'", "''")));
            }
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 像素（Pixels）-虚拟像素（dp）
        /// px - dp -> dp = px/(dpi/160);
        /// 根据不同的设备匹配出相同的大小
        /// LayoutParams requiredface = new LayoutParams(dptopx(240),dptopx(50));
        /// 根据分辨率将dp转化成像素px
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dpValue">dp类型的值</param>
        /// <returns></returns>
        public static int dp2px(Android.Content.Context context, float dpValue)
        {
            float scale = context.Resources.DisplayMetrics.Density;
            // Adding 0.5 before the int cast rounds positive values to the nearest whole number.
            // For example, 33 dp at density 1.5 gives 49.5 + 0.5 = 50 px.
            return (int)(dpValue * scale + 0.5f);
        }

        /// <summary>
        /// 根据分辨率将像素px转化成dp
        /// 像素（Pixels）-虚拟像素（dp）
        /// px-dp-> dp = px/(dpi/160);
        /// </summary>
        /// <param name="context"></param>
        /// <param name="pxValue">px类型的值</param>
        /// <returns></returns>
        public static int px2dp(Android.Content.Context context, float pxValue)
        {
            float scale = context.Resources.DisplayMetrics.Density;
            // For example, 100 px at density 3 gives 33.33 + 0.5 = 33.83, which is cast to 33 dp.
            return (int)(pxValue / scale + 0.5f);
        }

        /// <summary>
        /// 执行 服务器的SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static System.Data.DataTable ExecServerSql(string sql)
        {
            baseclass.n_findby_From tv = new baseclass.n_findby_From();
            tv.SetSQL(sql);
            DataTable ds = new DataTable();
            // Returns the table from baseclass.n_findby_From's ExecuteDataTable(-1) as it is.
            ds = tv.ExecuteDataTable(-1);
            return ds;
        }

        /// <summary>
        /// 执行 服务器的SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns>第一行第一列的值</returns>
        public static string ExecServerSqlStr(string sql)
        {
            baseclass.n_findby_From tv = new baseclass.n_findby_From();
            tv.SetSQL(sql);
            DataTable ds = new DataTable();
            ds = tv.ExecuteDataTable(-1);
            // Returns null for a null or empty result; otherwise it returns the first cell's text.
            // A database null becomes an empty string through DBNull.ToString.
            if (ds == null || ds.Rows.Count == 0) return null;
            return ds.Rows[0][0]?.ToString();
        }

        /// <summary>
        /// 计算字符串真实长度
        /// </summary>
        /// <param name="strObj"></param>
        /// <returns></returns>
        public static int StrLength(string inputString)
        {
            System.Text.ASCIIEncoding Encoding = new System.Text.ASCIIEncoding();
            int tempLen = 0;
            // ASCII encoding turns each character it cannot represent into byte 63 ('?'), and
            // those count as width 2 while other characters count as 1. So "中a" has width 3, and a
            // literal '?' also counts as 2.
            byte[] s = Encoding.GetBytes(inputString);
            foreach (byte i in s)
            {
                if (i == 63)
                {
                    tempLen += 2;
                }
                else tempLen += 1;
            }
            return tempLen;
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string StrLengthGB(string inputString, int length)
        {
            System.Text.ASCIIEncoding Encoding = new System.Text.ASCIIEncoding();
            int tempLen = 0;
            int realLen = 0;
            byte[] s = Encoding.GetBytes(inputString);
            foreach (byte i in s)
            {
                if (i == 63)
                {
                    tempLen += 2;
                    realLen += 1;
                }
                else { tempLen += 1; realLen += 1; }
                // Stops at the first character whose running width reaches length and returns the
                // text before that character. For example, "ab中d" with length 4 reaches 4 at "中"
                // and returns "ab". A string that never reaches length is returned whole.
                if (tempLen >= length)
                {
                    return inputString.Substring(0, realLen - 1);
                }
            }
            return inputString;
        }

        /// <summary>
        /// C# String.PadRight(int intLen,char paddingChar)方法含有中文字字符处理方法，将原本右补空格，中文字符自动再补一个
        /// </summary>
        /// <param name="str">源始字符串</param>
        /// <param name="totalWidth">总长度</param>
        /// <param name="paddingChar">补位长度值</param>
        /// <returns></returns>
        public static string PadRight(string str, int totalWidth, char paddingChar)
        {
            // Every space is removed before measuring.
            str = str.Replace(" ", "");

            // When the width exceeds totalWidth and the text has a wide character, the last
            // character is dropped and the check repeats. For example, "中中中" with totalWidth 4
            // becomes "中中" (width 4), which the last branch then leaves unpadded.
            if (Tools.StrLength(str) > totalWidth && Tools.StrLength(str) > str.Length)
            {
                return PadRight(str.Substring(0, str.Length - 1), totalWidth, paddingChar);
            }
            else if (Tools.StrLength(str) == str.Length)
            {
                // All-narrow text uses String.PadRight, which never shortens, so narrow text
                // longer than totalWidth is returned unchanged.
                return str.PadRight(totalWidth, paddingChar);
            }
            else
            {
                // Each wide character takes two columns, so the target character count is reduced
                // by the number of wide characters. For example, "中a" (width 3, length 2) with
                // totalWidth 6 pads to 5 characters, which adds 3 padding characters.
                int _i = Tools.StrLength(str) - str.Length;
                return str.PadRight((totalWidth - _i), paddingChar);
            }
        }

        /// <summary>
        /// C# String.PadLeft(int intLen,char paddingChar)方法含有中文字字符处理方法，将原本右补空格，中文字符自动再补一个
        /// </summary>
        /// <param name="str">源始字符串</param>
        /// <param name="totalWidth">总长度</param>
        /// <param name="paddingChar">补位长度值</param>
        /// <returns></returns>
        public static string PadLeft(string str, int totalWidth, char paddingChar)
        {
            // Unlike PadRight, spaces are kept and nothing is truncated; the wide-character
            // adjustment works the same way.
            if (Tools.StrLength(str) == str.Length)
            {
                return str.PadLeft(totalWidth, paddingChar);
            }
            else
            {
                int _i = Tools.StrLength(str) - str.Length;
                return str.PadLeft((totalWidth - _i), paddingChar);
            }
        }

        //UTF8编码的URL参数/中文编码解码
        public static string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str); //默认是System.Text.Encoding.Default.GetBytes(str)
            for (int i = 0; i < byStr.Length; i++)
            {
                // Percent-encodes every UTF-8 byte, letters and digits included, with lowercase
                // hex. For example, "中" becomes "%e4%b8%ad".
                sb.Append(@"%" + byStr[i].ToString("x2"));
            }

            return (sb.ToString());
        }

        public static string UrlDecode(string strUrl, Encoding encoding)
        {
            // The encoding argument is not used. Uri.UnescapeDataString decodes as UTF-8 and
            // leaves '+' as it is rather than turning it into a space.
            return Uri.UnescapeDataString(strUrl);
        }

        /// <summary> 
        /// 根据类名获取类型 
        /// </summary> 
        /// <param name="typeName">类名</param> 
        /// <returns>type</returns> 
        public static Type Typen(string typeName)
        {
            Type type = null;
            // The first pass asks each loaded assembly for the name as a full type name, namespace
            // included. Only if that fails does the second pass compare simple names, returning
            // the first match in assembly order.
            System.Reflection.Assembly[] asmblys = AppDomain.CurrentDomain.GetAssemblies();
            int n = asmblys.Length;
            for (int i = 0; i < n; i++)
            {
                type = asmblys[i].GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            for (int i = 0; i < n; i++)
            {
                // An exception from GetTypes propagates to the caller.
                Type[] types = asmblys[i].GetTypes();
                for (int j = 0, m = types.Length; j < m; j++)
                {
                    if (types[j].Name.Equals(typeName))
                    {
                        return types[j];
                    }
                }
            }
            // Still null here when neither pass found a match.
            return type;
        }

        /// <summary>
        /// 通过资源名获得资源Id
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="imageName"></param>
        /// <returns></returns>
        public static int GetResourceID(Activity activity, string imageName)
        {
            Context ctx = activity.BaseContext;
            // Looks only in the "mipmap" resource type of this package; GetIdentifier returns 0
            // when the name does not exist.
            int resId = activity.Resources.GetIdentifier(imageName, "mipmap", ctx.PackageName);
            return resId;
        }

        /// <summary>
        /// 判断是否在调试模式
        /// </summary>
        /// <param name="context"></param>
        /// <returns>true,调试；false,非调试</returns>
        public static bool IsApkInDebug(Context context)
        {
            try
            {
                ApplicationInfo info = context.ApplicationInfo;
                // Tests the Debuggable flag from the installed manifest, so it reflects the build
                // rather than whether a debugger is attached.
                return (info.Flags & ApplicationInfoFlags.Debuggable) != 0;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 执行震动效果
        /// </summary>
        /// <param name="context">Activity</param>
        /// <param name="milliseconds">震动毫秒数（最多1.5秒，最少50毫秒）</param>
        public static void GetVibrator(Activity activity, int milliseconds)
        {
            if (activity == null)
            {
                return;
            }
            Vibrator vibrator = (Vibrator)activity.GetSystemService(Context.VibratorService);
            long[] pattern = { 100, 400, 100, 400 };   // OFF/ON/OFF/ON...　　
            // Clamps the duration to 50–1500 ms, so 2000 becomes 1500 and 10 becomes 50.
            if (milliseconds > 1500) { milliseconds = 1500; }
            if (milliseconds < 50) { milliseconds = 50; }
            // Runs on a new thread so the caller is not blocked. The thread sleeps for the same
            // duration and then cancels the vibration.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                vibrator.Vibrate(milliseconds);
                System.Threading.Thread.Sleep(milliseconds);
                vibrator.Cancel();//停止震动                
            })).Start();
        }

        /// <summary>
        /// 执行震动效果
        /// </summary>
        /// <param name="context">Activity</param>
        /// <param name="isLong">震动毫秒数（最多1.5秒，最少50毫秒）</param>
        public static void GetVibrator(Activity activity, bool isLong = false)
        {
            if (activity == null)
            {
                return;
            }
            // A long vibration is 1000 ms and a short one is 50 ms. Calling GetVibrator(activity)
            // with no second argument picks this overload and gives the short one.
            if (isLong)
            {
                GetVibrator(activity, 1000);
            }
            else
            {
                GetVibrator(activity, 50);
            }
        }
    }
}
