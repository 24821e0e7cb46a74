/*
 * Downloads an update package and hands it to the Android package installer. When started with a
 * "downloadurl" extra, it downloads straight from that URL. Otherwise it fetches a list of
 * download servers, parses the "UpFiles" JSON, probes each server over FTP or HTTP, and downloads
 * from the first one that reports a size above zero. Methods share the chosen source through
 * fields: a non-empty downLoadURL selects HTTP, and the as_ fields hold the FTP connection.
 * DownLoadApp treats a result starting with "ER" as an error and otherwise launches the installer;
 * failures end by returning to LoginActivity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using baseclass;

namespace erp.print
{
    [Activity(Label = "下载更新包")]
    public class DownloadActivity : BaseActivity
    {
        TextView txt_title;
        TextView txt_msg;
        ProgressBar progressBar;

        /// <summary>
        /// HTTP source; a non-empty value makes DownLoadApp use of_updatehttp, while an empty one
        /// selects of_updateftp with the as_ fields.
        /// </summary>
        string downLoadURL;

        DataTable adt_DownList;
        DataTable adt_UpFiles;

        /// <summary>
        /// Package size reported by the probed server; an existing local file of exactly this
        /// length is reused without downloading. It is set only in CheckDown, so it stays 0 when a
        /// direct URL was passed in.
        /// </summary>
        long filesize;
        /// <summary>
        /// Last measured speed in KB/s, shared by the HTTP read loop and FTPProgress.
        /// </summary>
        decimal ade_speed;

        // 发起请求后，本地文件大小  
        long RestPosition = 0;
        // 系统电源锁，下载时保持屏幕常亮  
        PowerManager.WakeLock m_wklk;

        /// <summary>
        /// Start of the current speed-measurement window; it is reset each time the speed text is
        /// refreshed.
        /// </summary>
        DateTime begindate;
        /// <summary>
        /// Bytes received over FTP since begindate, summed from ThisDownLength in FTPProgress.
        /// </summary>
        long downlength;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Create your application here
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.download);

            downLoadURL = Intent.GetStringExtra("downloadurl");

            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
            // ScreenDim keeps the screen on but dimmed while downloading; the lock is tagged with
            // the activity's class name.
            m_wklk = pm.NewWakeLock(WakeLockFlags.ScreenDim, this.Class.CanonicalName);

            m_wklk.Acquire();

            //控件实例化  
            txt_title = (TextView)FindViewById(Resource.Id.text);
            txt_msg = (TextView)FindViewById(Resource.Id.textContent);
            progressBar = (ProgressBar)FindViewById(Resource.Id.ProgressBarLoading);
            string UpFiles = Intent.GetStringExtra("UpFiles");
            // A direct URL skips the server list; the download runs on its own thread because it
            // blocks on network reads.
            if (!string.IsNullOrEmpty(downLoadURL))
            { new Thread(DownLoadApp).Start(); }
            else
            { CheckDownList(UpFiles); }

            // Long-pressing the title deletes the whole download folder, which also discards any
            // partial file a later download would resume from.
            txt_title.LongClick += delegate
            {
                string dirpath = "/sdcard/erp/stor/down/";
                Tools.DeleteFolder(dirpath);
                this.UIToast("已清空下载文件夹");
            };
        }

        protected override void OnPause()
        {
            // The lock is released only if still held; it is acquired once in OnCreate and not
            // again on resume.
            if (m_wklk != null && (m_wklk.IsHeld == true))
            {
                m_wklk.Release();
            }
            base.OnPause();
        }

        private void CheckDownList(string UpFiles)
        {
            // The request and its parsing run off the UI thread; each early return leaves its
            // failure message in txt_msg.
            new Thread(new ThreadStart(delegate () {
                PackageInfo pkgInfo = this.PackageManager.GetPackageInfo(this.PackageName, 0);
                UIText(txt_msg, "正在获取下载服务器列表\n请稍后...");
                DataTable ldt_Send = new DataTable();
                // The request carries an app id, this build's version code and a company name as
                // columns of a single-row table.
                ldt_Send = gydatatable.of_AddColumn(ldt_Send, "appid", "padbarcode");
                ldt_Send = gydatatable.of_AddColumn(ldt_Send, "clientver", pkgInfo.VersionCode.ToString());
                ldt_Send = gydatatable.of_AddColumn(ldt_Send, "appcomname", "gardalin");
                string ls_back = ERPcommClient.Client_YW.SendText("T-downserverlist", ldt_Send);
                DataTable ldt_back;
                string ls_msg;
                if (!ERPcommClient.Client_YW.GetDataTableReturn(ls_back, out ldt_back, out ls_msg))
                { UIText(txt_msg, ls_msg); return; }

                // Each row of the "serverlist" table gives ip, "Y" flags for http and ftp, and
                // credentials.
                DataTable dt = ERPcommClient.GetSelectTable(ldt_back, "serverlist");
                adt_DownList = dt;

                UIText(txt_msg, "器列表获取成功");
                // UpFiles is expected to hold JSON for a table whose first row gives filesize,
                // ver, filename and downfilename.
                adt_UpFiles = Json.JsonToDataTable(UpFiles);
                if (adt_DownList == null)
                {
                    UIText(txt_msg, "未获取到下载服务器列表，更新失败"); return;
                }
                if (adt_UpFiles == null)
                {
                    UIText(txt_msg, "未获取到下载文件列表，更新失败"); return;
                }
                new Thread(new ThreadStart(CheckDown)).Start();
            }
            )).Start();
        }

        /// <summary>
        /// Tries the servers in table order and stops at the first one that can serve the file;
        /// when a row has both flags set, only FTP is tried for it.
        /// </summary>
        private void CheckDown()
        {
            progressBar.Max = 100;
            UIText(txt_msg, "正在解析更新信息.请稍后");
            string ls_filesize = gydatatable.of_GetData(adt_UpFiles, 0, "filesize", "");
            string ls_ver = gydatatable.of_GetData(adt_UpFiles, 0, "ver", "");

            string filename = gydatatable.of_GetData(adt_UpFiles, 0, "filename", "");
            string downfilename = gydatatable.of_GetData(adt_UpFiles, 0, "downfilename", "");
            foreach (DataRow ldr_row in adt_DownList.Rows)
            {
                string ip = ldr_row["ip"]?.ToString();
                string http = ldr_row["http"]?.ToString();
                string ftp = ldr_row["ftp"]?.ToString();
                string myusername = ldr_row["myusername"]?.ToString();
                string mypassword = ldr_row["mypassword"]?.ToString();
                if (ftp == "Y")
                {
                    UIText(txt_msg, "检查ftp下载服务器:" + ip);
                    Thread.Sleep(500);
                    // The FTP directory is downfilename up to its last slash, so "/apk/erp.apk"
                    // gives "/apk"; the file name comes from the UpFiles row.
                    string dir = downfilename.Substring(0, downfilename.LastIndexOf("/"));

                    filesize = CheckFtpFile(ip, myusername, mypassword, dir, filename);
                    // A size of 0 or below means the server or file is unreachable, so the loop
                    // moves to the next row.
                    if (filesize <= 0)
                    {
                        UIText(txt_msg, "无法下载文件,正在切换服务器,请稍后");
                        Thread.Sleep(500);
                        continue;
                    }

                    // Clearing downLoadURL makes DownLoadApp take the FTP branch, using the as_
                    // fields set here.
                    downLoadURL = "";
                    as_ip = ip;
                    as_user = myusername;
                    as_pass = mypassword;
                    as_dir = dir;
                    as_filename = filename;
                    DownLoadApp();
                    // Returning here means the failure logging below runs only when no server
                    // succeeded.
                    return;
                }
                else if (http == "Y")
                {
                    UIText(txt_msg, "检查http下载服务器:" + ip);
                    Thread.Sleep(500);

                    string fielurl = string.Format("http://{0}{1}?user={2}&pass={3}", ip, downfilename, myusername, mypassword);
                    filesize = CheckHttpFile(fielurl);
                    if (filesize <= 0)
                    {
                        UIText(txt_msg, "无法下载文件,正在切换服务器,请稍后");
                        Thread.Sleep(500);
                        continue;

                    }
                    downLoadURL = fielurl;
                    as_ip = "";
                    DownLoadApp();
                    return;
                }

            }

            // A copy is logged so the password column can be dropped without changing
            // adt_DownList.
            DataTable ldt_log = adt_DownList.Copy();
            if (ldt_log.Columns.Contains("mypassword"))
            { ldt_log.Columns.Remove("mypassword"); }
            Log.Write("无法下载更新包", Json.DataTableToJson(ldt_log), "downapk");
            UIText(txt_msg, "所有下载服务器均下载失败,无法下载文件,请稍后再试"); return;
        }

        /// <summary>
        /// Blocks on the network, so it is called only from a background thread: either the one
        /// started in OnCreate or the CheckDown thread.
        /// </summary>
        private void DownLoadApp()
        {
            progressBar.Max = 100;
            UIText(txt_msg, "正在准备下载，请耐心等待.下载完成后按提示安装");
            Thread.Sleep(500);
            string path = "";
            if (!string.IsNullOrEmpty(downLoadURL))
            { path = of_updatehttp(); }
            else
            { path = of_updateftp(); }

            // Both download methods return either a local file path or a string starting with
            // "ER", so the first two characters decide success.
            if (path.Substring(0, 2) != "ER")
            {
                UIText(txt_msg, "按提示进行安装安装,长按此提示返回登陆页");

                try
                {
                    // The long-press handler is attached before the installer starts, so the user
                    // can get back to login afterwards.
                    txt_msg.LongClick += delegate
                    {
                        this.StartActivity(typeof(LoginActivity));
                    };

                    Java.IO.File file = new Java.IO.File(path);
                    Intent intent = new Intent(Intent.ActionView);
                    intent.AddFlags(ActivityFlags.NewTask);
                    //判断是否是AndroidN以及更高的版本  
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                    {
                        Android.Net.Uri contentUri = Android.Support.V4.Content.FileProvider.GetUriForFile(this.ApplicationContext, "com.erp.lansatia", file);
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        intent.SetDataAndType(contentUri, "application/vnd.android.package-archive");
                    }
                    else
                    {
                        intent.SetDataAndType(Android.Net.Uri.FromFile(file), "application/vnd.android.package-archive");
                    }
                    this.StartActivity(intent);
                }
                catch (Exception e)
                {
                    // Deletes the folder holding the package so the next attempt does not reuse a
                    // broken file, then counts down five seconds before returning to login.
                    Tools.DeleteFolder(path.Substring(0, path.LastIndexOf('/')));
                    for (int i = 0; i < 5; i++)
                    {
                        UIText(txt_msg, "下载的文件有误，可能是由于网络问题下载失败或在下载"
                          + "过程中用户退出，导致文件未下载完成，错误文件已成功清除" + (5 - i).ToString() + "秒后自动返回主页面");
                        Thread.Sleep(1000);
                    }
                    Tools.Log("Loading.DownLoadApp", "下载的文件有误，可能是由于网络问题下载失败或在下载"
                     + "过程中用户退出，导致文件未下载完成，错误文件已成功清除", "down");
                    this.StartActivity(typeof(LoginActivity));
                }

            }
            else
            {
                for (int i = 0; i < 5; i++)
                {

                    // Here path holds the error text; the countdown shows 5 down to 1.
                    UIText(txt_msg, path + (5 - i).ToString() + "秒后自动返回主页面");
                    Thread.Sleep(1000);
                }
                this.StartActivity(typeof(LoginActivity));

            }
        }

        /// <summary>
        /// 开始下载服务器文件,下载成功后返回文件路径和文件名
        /// 下载失败返回ER-文件开头
        /// </summary>
        private string of_updatehttp()
        {
            string dirpath = "/sdcard/erp/stor/down/";

            if (!Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }
            //文件实例  
            string filename = downLoadURL.Substring(downLoadURL.LastIndexOf("/") + 1);
            // A query string is stripped from the name, so ".../erp.apk?user=a&pass=b" gives
            // "erp.apk".
            if (filename.IndexOf("?") > -1)
            {
                filename = filename.Substring(0, filename.IndexOf("?"));
            }
            DirectoryInfo fileDir = new DirectoryInfo(dirpath);
            //如果目录不存在  
            if (!fileDir.Exists)
            {
                Directory.CreateDirectory(dirpath);
                DirectoryInfo fileDirs = new DirectoryInfo(dirpath);
                fileDirs.Attributes = 0;
            }
            //创建文件对象  
            string filePath = dirpath + filename;
            //如果文件存在  
            if (File.Exists(filePath))
            {
                // A file already at the expected size is returned as complete. Any other length is
                // stored in RestPosition, so DownloadFileHttp asks only for the remaining bytes.
                if (new FileInfo(filePath).Length == filesize)
                {
                    return filePath;
                }
                else
                {
                    RestPosition = new FileInfo(filePath).Length;
                }
            }
            try
            {
                bool flag = DownloadFileHttp(downLoadURL, dirpath + filename);
                if (flag)
                {
                    return dirpath + filename;
                }
                else
                {
                    // On failure the whole download folder is removed, so the next try starts from
                    // zero instead of resuming.
                    Tools.DeleteFolder(dirpath);
                    Tools.Log("Loading.of_update", "文件下载失败-下载链接：" + downLoadURL.Split('?')[0], "down");
                    // DownLoadApp recognises failure by this "ER" prefix.
                    return ("ER-9Http下载失败");
                }

            }
            catch (Exception e)
            {
                Tools.Log("ER-10文件下载失败", e.Message, "down");
                return "ER-10Http文件下载失败";
            }

        }

        /// <summary>
        /// Follows the same steps as of_updatehttp, but the file name and connection come from the
        /// as_ fields set in CheckDown, and DownloadFileFtp is not given RestPosition.
        /// </summary>
        private string of_updateftp()
        {
            string dirpath = "/sdcard/erp/stor/down/";

            if (!Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }
            string filename = as_filename;
            //文件实例  
            DirectoryInfo fileDir = new DirectoryInfo(dirpath);
            //如果目录不存在  
            if (!fileDir.Exists)
            {
                Directory.CreateDirectory(dirpath);
                DirectoryInfo fileDirs = new DirectoryInfo(dirpath);
                fileDirs.Attributes = 0;
            }
            //创建文件对象  
            string filePath = dirpath + filename;
            //如果文件存在  
            if (File.Exists(filePath))
            {
                if (new FileInfo(filePath).Length == filesize)
                {
                    return filePath;
                }
                else
                {
                    RestPosition = new FileInfo(filePath).Length;
                }
            }
            try
            {
                bool flag = DownloadFileFtp(as_ip, as_filename, as_dir, as_user, as_pass);
                if (flag)
                {
                    return dirpath + filename;
                }
                else
                {
                    Tools.DeleteFolder(dirpath);
                    Tools.Log("Loading.of_update", "文件下载失败-下载链接：" + downLoadURL, "down");
                    return ("ER-9Ftp下载失败");
                }

            }
            catch (Exception e)
            {
                Tools.Log("ER-10文件下载失败", e.Message, "down");
                return "ER-10Ftp文件下载失败";
            }

        }

        /// <summary>
        ///从服务器上下载文件
        /// </summary>
        ///<param name="URL">下载文件地址</param> 
        ///<param name="fullFileName">下载后另存为（全路径）</param>
        public bool DownloadFileHttp(string URL, string fullFileName)
        {
            try
            {
                float percent = 0;
                this.UIText(txt_msg, "开始连接下载服务器...");


                string filename = Path.GetFileName(fullFileName);
                begindate = DateTime.Now;
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(URL);

                // A non-zero RestPosition asks the server for bytes from that offset onward.
                if (RestPosition != 0)
                    request.AddRange(RestPosition);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                // With a range request, ContentLength counts only the remaining bytes; it is
                // corrected below when the resume is confirmed.
                long totalBytes = response.ContentLength;

                Stream st = response.GetResponseStream();
                // OpenOrCreate keeps existing content, so writing starts at offset 0 unless the
                // Seek below moves to the end of the partial file.
                Stream so = new FileStream(fullFileName, FileMode.OpenOrCreate);
                long totalDownloadedByte = 0;
                if (RestPosition != 0)
                {
                    // Content-Range looks like "bytes 1000-1999/2000", and the text after "bytes "
                    // up to "-" gives "1000". Only if that equals RestPosition does writing resume
                    // there, with both counters including the earlier 1000 bytes, so the total
                    // shows 2000 rather than 1000.
                    string statusDesc = response.Headers["Content-Range"];
                    if (statusDesc != null && statusDesc.StartsWith("bytes"))
                    {
                        statusDesc = statusDesc.Substring(6);
                        statusDesc = statusDesc.Substring(0, statusDesc.IndexOf("-"));
                        if (statusDesc == RestPosition.ToString())
                        {
                            so.Seek(RestPosition, SeekOrigin.Begin);
                            totalDownloadedByte = totalDownloadedByte + RestPosition;
                            totalBytes = totalBytes + RestPosition;
                        }
                    }

                    // Reset so that a later download starts from zero unless of_updatehttp sets it
                    // again.
                    RestPosition = 0;
                }
                byte[] by = new byte[1024];
                int osize = st.Read(by, 0, (int)by.Length);
                int downloadSize = 0;
                // Copies in 1 KB chunks until Read returns 0.
                while (osize > 0)
                {
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, (int)by.Length);
                    // downloadSize sums the bytes read since the last speed update, counting the
                    // read just made for the next pass.
                    downloadSize = downloadSize + osize;

                    percent = (float)totalDownloadedByte / (float)totalBytes * 100;
                    // The text is refreshed at most about twice a second. Speed is the window's
                    // bytes divided by 1024 and by its seconds, so 51,200 bytes over 0.5 s gives
                    // 100 KB/s.
                    if ((DateTime.Now - begindate).TotalSeconds > 0.5)
                    {
                        ade_speed = (decimal)downloadSize / 1024 / (decimal)(DateTime.Now - begindate).TotalSeconds;
                        begindate = DateTime.Now;
                        downloadSize = 0;
                        this.UIText(txt_msg, string.Format("{0}\n{1}%  {2}/{3}\n下载速度 {4}KB/s"
                            , filename, percent.ToString("f1"), ((decimal)totalDownloadedByte / 1024 / 1024).ToString("0.##") + "MB"
                            , ((decimal)totalBytes / 1024 / 1024).ToString("0.##") + "MB", ade_speed.ToString("0.##")));
                    }

                    // The bar's maximum is 100, so the truncated percent maps onto it directly.
                    progressBar.Progress = (int)percent;

                }
                so.Close();
                st.Close();
                response.Close();
                request.Abort();
                return true;
            }
            catch (Exception e)
            {
                // Any network or file error is logged and reported as false; of_updatehttp then
                // removes the download folder.
                Tools.Log("Loading.DownloadFile", e.Message, "down");
                return false;
            }
        }

        /// <summary>
        /// FTP文件下载
        /// </summary>
        public bool DownloadFileFtp(string ip, string filename, string dir, string user, string pass)
        {
            string dirpath = "/sdcard/erp/stor/down/";
            if (!Directory.Exists(dirpath))
            {
                Directory.CreateDirectory(dirpath);
            }
            this.UIText(txt_msg, "开始连接下载服务器...");
            // Connects on port 21 with the server's credentials; each failing step sets a message
            // and returns false.
            FTPClient ftp = new FTPClient(ip, "/", user, pass, 21);
            if (!ftp.Connect())
            {
                this.UIText(txt_msg, "文件服务器连接失败"); return false;
            }
            if (!ftp.ChDir(dir))
            {
                this.UIText(txt_msg, "下载失败,指定目录不存在"); return false;
            }
            ftp.ChDir(dir);
            this.UIText(txt_msg, "开始下载，请稍后...");
            if (ftp.GetFileSize(filename) <= 0)
            {
                this.UIText(txt_msg, "下载失败,指定文件不存在");
                return false;
            }
            begindate = DateTime.Now;
            // FTPProgress is passed as the progress callback; the file is saved under the same
            // name in the download folder.
            if (!ftp.DownLoad(dirpath, filename, filename, FTPProgress))
            {
                this.UIText(txt_msg, string.Format("{0}下载失败", filename));
                return false;
            }

            ftp.DisConnect();
            return true;
        }

        /// <summary>
        /// 检查文件是否存在
        /// </summary>
        public long CheckHttpFile(string url)
        {
            // The size is taken from the response's ContentLength. Any exception, such as an error
            // status or a refused connection, returns -1, and a response without a length also
            // gives -1, which CheckDown treats as failure.
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                return totalBytes;
            }
            catch
            {
                return -1;
            }

        }

        /// <summary>
        /// 检查Ftp文件是否存在
        /// </summary>
        public long CheckFtpFile(string ip, string user, string pass, string dir, string filename)
        {
            // Returns -1 if connecting, changing directory or finding a positive size fails;
            // otherwise it returns the size in bytes.
            FTPClient ftp = new FTPClient(ip, "/", user, pass, 21);
            if (!ftp.Connect())
            {
                return -1;
            }
            if (!ftp.ChDir(dir))
            {
                return -1;
            }
            ftp.ChDir(dir);
            long lngsize = ftp.GetFileSize(filename);
            if (lngsize <= 0)
            {
                return -1;
            }
            return lngsize;
        }

        /// <summary>
        /// ai_Percent is in tenths of a percent, from 0 to 1000. A value of 455 sets the bar to 45,
        /// shows "45.5", and reports TotalLength times 455/1000 as downloaded.
        /// </summary>
        private void FTPProgress(int ai_Percent, FTPClient ftp)
        {
            progressBar.Progress = ai_Percent / 10;
            downlength += ftp.ThisDownLength;
            // Speed is averaged over windows longer than one second, using the bytes summed in
            // downlength.
            if ((DateTime.Now - begindate).TotalSeconds > 1)
            {
                ade_speed = (decimal)downlength / 1024 / (decimal)(DateTime.Now - begindate).TotalSeconds;
                begindate = DateTime.Now;
                downlength = 0;
                this.UIText(txt_msg, string.Format("{0}\n{1}%  {2}/{3}\n下载速度 {4}KB/s", as_filename, ((decimal)ai_Percent / 10).ToString("0.0")
                   , ((decimal)ftp.TotalLength / 1024 / 1024 * ai_Percent / (decimal)1000).ToString("0.##") + "MB"
                   , ((decimal)ftp.TotalLength / 1024 / 1024).ToString("0.##") + "MB", ade_speed.ToString("0.##")));
            }

        }

        /// <summary>
        /// Back opens a dialog instead of leaving: "确定" only closes it, and "强行退出" calls
        /// Tools.EXIT.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("获取数据过程不能退出程序");
                builder.SetNegativeButton("确定", delegate { });
                builder.SetPositiveButton("强行退出", delegate
                {
                    Tools.EXIT(this);
                });
                UIBuilderShow(this, builder);
                return false;
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Back is also caught here at dispatch, before it reaches OnKeyDown, with the same dialog.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("获取数据过程不能退出程序");
                builder.SetNegativeButton("确定", delegate { });
                builder.SetPositiveButton("强行退出", delegate
                {
                    Tools.EXIT(this);
                });
                UIBuilderShow(this, builder);
                return false;
            }
            return base.DispatchKeyEvent(e);
        }
        /// <summary>
        /// FTP connection data of the chosen server, set in CheckDown; as_ip is cleared when an
        /// HTTP server is picked, and as_filename also labels the FTP progress text.
        /// </summary>
        string as_ip = "";
        string as_user = "";
        string as_pass = "";
        string as_dir = "";
        string as_filename = "";

    }
}
