/*
 * Downloads an update package over HTTP or FTP, shows its progress, and hands the finished file to
 * the system package installer. If the launching intent carries a downloadurl extra, the HTTP path
 * runs directly. Otherwise a background thread asks the ERP service for a server list and parses
 * the UpFiles JSON extra, and CheckDown tries each listed server until one reports a positive file
 * size. The chosen server's details reach DownLoadApp through shared fields (downLoadURL, as_ip,
 * as_user, as_pass, as_dir, as_filename, filesize). DownLoadApp picks HTTP when downLoadURL is
 * non-empty and FTP otherwise. Both download helpers return either a local path or a string
 * starting with ER, and DownLoadApp branches on that prefix.
 */
using System;
using System.IO;

using Newtonsoft.Json.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Database.Sqlite;
using AndroidX.Core.Content;
using Android.Content.PM;
using baseclass;

namespace erp.print
{
    [Activity(Label = "下载更新包")]
    public class DownloadActivity : BaseActivity
    {
        private TextView txt_title;
        private TextView txt_msg;
        private ProgressBar progressBar;

        /// <summary>
        /// Selects the transport: non-empty means HTTP. It comes from the intent extra or is set by
        /// CheckDown, which clears it to select FTP.
        /// </summary>
        private string downLoadURL;
        /// <summary>
        /// Server rows from the ERP service; CheckDown reads the ip, http, ftp, myusername and
        /// mypassword columns of each row.
        /// </summary>
        private System.Data.DataTable adt_DownList;
        /// <summary>
        /// Parsed from the UpFiles extra; only row 0 is read, for filename, filesize, ver and
        /// downfilename.
        /// </summary>
        private System.Data.DataTable adt_UpFiles;
        /// <summary>
        /// FTP connection details chosen by CheckDown and read by of_updateftp; CheckDown resets
        /// as_ip to empty when it picks an HTTP server.
        /// </summary>
        private string as_ip = "";
        private string as_user = "";
        private string as_pass = "";
        private string as_dir = "";
        private string as_filename = "";
        /// <summary>
        /// Remote size reported by the server check. A local file of exactly this length is treated
        /// as already downloaded. It stays 0 when the activity starts straight from a download URL.
        /// </summary>
        private long filesize;
        private decimal ade_speed;
        /// <summary>
        /// Length of an existing partial local file. When non-zero, DownloadFileHttp requests bytes
        /// from this offset and then resets it to 0.
        /// </summary>
        long RestPosition;
        PowerManager.WakeLock m_wklk;
        /// <summary>
        /// Start of the current speed-measuring window, shared by the HTTP read loop and
        /// FTPProgress.
        /// </summary>
        DateTime begindate;
        /// <summary>
        /// Bytes accumulated by FTPProgress in the current speed window, cleared each time the
        /// speed is shown.
        /// </summary>
        long downlength;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.Download);

            // A missing or empty downloadurl extra sends the activity down the server-list and FTP
            // path below.
            downLoadURL = Intent.GetStringExtra("downloadurl");

            // 获取PowerManager和WakeLock对象
            PowerManager powerManager = (PowerManager)GetSystemService(Context.PowerService);
            // A screen-dim wake lock keeps the screen from turning off while downloading; OnPause
            // releases it, and nothing in this class acquires it again.
            m_wklk = powerManager.NewWakeLock(WakeLockFlags.ScreenDim, this.Class.CanonicalName);
            m_wklk.Acquire();

            txt_title = FindViewById<TextView>(Resource.Id.txt_title);
            txt_msg = FindViewById<TextView>(Resource.Id.txt_msg);
            progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar1);

            string UpFiles = Intent.GetStringExtra("UpFiles");


            if (!string.IsNullOrEmpty(downLoadURL))
            {
                //http下载
                System.Threading.Thread mythread = new System.Threading.Thread(DownLoadApp);
                // DownLoadApp blocks on network I/O and Thread.Sleep, so it runs on its own thread
                // instead of the UI thread.
                mythread.Start();
            }
            else
            {
                //读参数进行ftp下载

                CheckDownList(UpFiles);
            }

            // A long press on the title wipes the whole down folder, removing finished and partial
            // downloads alike.
            txt_title.LongClick += (o, e) =>
            {
                //长按删除arg/down目录下所有文件
                string folder = Tools.appFolder + "down/";
                Tools.DeleteFolder(folder);
                UIToast("已清空下载文件夹");
            };
        }

        protected override void OnPause()
        {
            // 在适当的生命周期方法中释放WakeLock对象
            if (m_wklk != null && m_wklk.IsHeld)
                m_wklk.Release();
            base.OnPause();
        }

        /// <summary>
        /// Fetches the download server list on a background thread, sending the app id, the
        /// installed version code and a company name as request columns. Once both the server table
        /// and the file table are available, it starts CheckDown on a further thread. Each failure
        /// writes a message to txt_msg and stops without downloading.
        /// </summary>
        private void CheckDownList(string UpFiles)
        {
            //从默认下载服务器下载更新配置
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                PackageInfo pInfo = this.PackageManager.GetPackageInfo(this.PackageName, 0);
                UIText(txt_msg, "正在获取下载服务器列表\n请稍后...");
                System.Data.DataTable ldt_tmp = new System.Data.DataTable();
                ldt_tmp = baseclass.gydatatable.of_AddColumn(ldt_tmp, "appid", "MO");
                ldt_tmp = baseclass.gydatatable.of_AddColumn(ldt_tmp, "clientver", pInfo.VersionCode.ToString());
                ldt_tmp = baseclass.gydatatable.of_AddColumn(ldt_tmp, "appcomname", "gardalin");

                // Sends the request table under the T-downserverlist command; GetDataTableReturn
                // unpacks the reply or yields an error text for display.
                string ls_result = ERPcommClient.Client_YW.SendText("T-downserverlist", ldt_tmp, null, "", 0);

                System.Data.DataTable ldt_DownList;
                string ls_err;
                if (!ERPcommClient.Client_YW.GetDataTableReturn(ls_result, out ldt_DownList, out ls_err))
                {
                    UIText(txt_msg, ls_err);
                    return;
                }

                // Narrows the reply to its serverlist table; the null check below catches a
                // missing table.
                ldt_DownList = ERPcommClient.GetSelectTable(ldt_DownList, "serverlist");

                adt_DownList = ldt_DownList;
                this.UIText(txt_msg, "器列表获取成功");
                // UpFiles判断是否是json格式
                adt_UpFiles = baseclass.Json.JsonToDataTable(UpFiles, "json");
                if (adt_DownList == null)
                {
                    this.UIText(txt_msg, "未获取到下载服务器列表，更新失败");
                    return;
                }
                if (adt_UpFiles == null)
                {
                    this.UIText(txt_msg, "未获取到下载文件列表，更新失败");
                    return;
                }
                System.Threading.Thread mythread = new System.Threading.Thread(CheckDown);
                mythread.Start();
            })).Start();
        }

        /// <summary>
        /// Walks adt_DownList in row order. FTP is tried when the ftp column is Y. HTTP is tried
        /// only when ftp is not Y and http is Y, so a row marked for FTP never falls back to HTTP.
        /// The first server reporting a positive size wins, and DownLoadApp runs on this same
        /// thread. If no row succeeds, the server list is logged and an error is shown.
        /// </summary>
        private void CheckDown()
        {
            progressBar.Max = 100;
            this.UIText(txt_msg, "正在解析更新信息.请稍后");

            string ls_filename = gydatatable.of_GetData(adt_UpFiles, 0, "filename");
            string ls_filesize = gydatatable.of_GetData(adt_UpFiles, 0, "filesize");
            string ls_ver = gydatatable.of_GetData(adt_UpFiles, 0, "ver");
            string downfilename = gydatatable.of_GetData(adt_UpFiles, 0, "downfilename");

            foreach (System.Data.DataRow ldr_row in adt_DownList.Rows)
            {
                string ip = ldr_row["ip"]?.ToString();
                string http = ldr_row["http"]?.ToString();
                string ftp = ldr_row["ftp"]?.ToString();
                string user = ldr_row["myusername"]?.ToString();
                string pass = ldr_row["mypassword"]?.ToString();

                if (ftp == "Y")// 先尝试ftp,再尝试http
                {
                    this.UIText(txt_msg, "检查ftp下载服务器:" + ip);
                    System.Threading.Thread.Sleep(500);

                    // The FTP directory is downfilename up to its last slash, so /apk/v2/app.apk
                    // gives /apk/v2. The remote file name comes from the separate filename column.
                    string dir = downfilename.Substring(0, downfilename.LastIndexOf("/"));
                    this.filesize = CheckFtpFile(ip, user, pass, dir, ls_filename);//server有文件,并有返回文件长度
                    if (this.filesize <= 0)
                    {
                        this.UIText(txt_msg, "无法下载文件,正在切换服务器,请稍后");
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }

                    // An empty downLoadURL is what makes DownLoadApp choose of_updateftp.
                    this.downLoadURL = "";//ftp的URL不知道怎么用在handle类里写 因此用全局变量传
                    as_ip = ip;
                    as_user = user;
                    as_pass = pass;
                    as_dir = dir;
                    as_filename = ls_filename;
                    DownLoadApp();
                    return;
                }
                else if (http == "Y")
                {
                    this.UIText(txt_msg, "检查http下载服务器:" + ip);
                    System.Threading.Thread.Sleep(500);

                    string ls_url = string.Format("http://{0}{1}?user={2}&pass={3}", ip, downfilename, user, pass);

                    // CheckHttpFile issues a full GET and returns its Content-Length, or -1 on any
                    // exception.
                    filesize = CheckHttpFile(ls_url);
                    if (filesize <= 0)
                    {
                        this.UIText(txt_msg, "无法下载文件,正在切换服务器,请稍后");
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    downLoadURL = ls_url;
                    // Clears the FTP host so the fields reflect the HTTP choice.
                    as_ip = "";
                    DownLoadApp();
                    return;
                }
            }

            Log.Write("无法下载更新包", baseclass.Json.DataTableToJson(adt_DownList), "downapk");
            this.UIText(txt_msg, "所有下载服务器均下载失败,无法下载文件,请稍后再试");
        }

        /// <summary>
        /// Runs the helper matching downLoadURL. Any result not starting with ER is treated as a
        /// local file path, and the installer is launched for it. For an error string, it counts
        /// down five seconds on screen and then stays on this page.
        /// </summary>
        private void DownLoadApp()
        {
            progressBar.Max = 100;
            this.UIText(txt_msg, "正在准备下载，请耐心等待.下载完成后按提示安装");
            System.Threading.Thread.Sleep(500);
            string ls_file = "";
            if (!string.IsNullOrEmpty(downLoadURL))
            {
                //http下载

                ls_file = of_updatehttp();
            }
            else
            {
                //ftp

                ls_file = of_updateftp();
            }

            // Helpers signal failure with codes such as ER-9 or ER-10; any other value is the
            // saved file path.
            if (ls_file.Substring(0, 2) != "ER")
            {
                this.UIText(txt_msg, "按提示进行安装安装,长按此提示返回登陆页");

                try
                {
                    // A long press on the message opens the login page, giving the user a way out
                    // after the installer appears.
                    txt_msg.LongClick += (b, e) =>
                    {
                        StartActivity(typeof(LoginActivity));
                    };

                    Java.IO.File file = new Java.IO.File(ls_file);

                    Intent intent = new Intent(Intent.ActionView);
                    intent.AddFlags(ActivityFlags.NewTask);
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
                    {
                        //兼容android7.0以上版本
                        Android.Net.Uri apkUri = FileProvider.GetUriForFile(this.ApplicationContext, "com.erp.webapp", file);
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        intent.SetDataAndType(apkUri, "application/vnd.android.package-archive");
                    }
                    else
                    {
                        intent.SetDataAndType(Android.Net.Uri.FromFile(file), "application/vnd.android.package-archive");
                    }
                    StartActivity(intent);
                }
                catch (Exception ex)
                {
                    // If launching the installer throws, the whole folder containing the file is
                    // deleted (so other files in down/ go too). After a five-second countdown, the
                    // login page opens.
                    Tools.DeleteFolder(ls_file.Substring(0, ls_file.LastIndexOf('/')));
                    for (int i = 0; i < 5; i++)
                    {
                        this.UIText(txt_msg, "下载的文件有误，可能是由于网络问题下载失败或在下载过程中用户退出，导致文件未下载完成，错误文件已成功清除" + (5 - i).ToString() + "秒后自动返回主页面");
                        System.Threading.Thread.Sleep(1000);
                    }
                    Tools.Log("Loading.DownLoadApp", "下载的文件有误，可能是由于网络问题下载失败或在下载过程中用户退出，导致文件未下载完成，错误文件已成功清除", "down");
                    StartActivity(typeof(LoginActivity));
                }
            }
            else
            {
                for (int i = 0; i < 5; i++)
                {
                    this.UIText(txt_msg, ls_file + (5 - i).ToString() + "秒后自动返回主页面");
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Ensures down/ exists and derives the local name from the URL's last segment minus any
        /// query, so …/files/app.apk?user=a gives app.apk. A local file whose length equals
        /// filesize is returned without downloading; a file of any other length sets RestPosition
        /// for a resumed request. If DownloadFileHttp reports failure, the down folder is removed
        /// and ER-9 is returned; an exception returns ER-10 without removing anything.
        /// </summary>
        private string of_updatehttp()
        {
            string ldir = Tools.appFolder + "down/";
            if (!System.IO.Directory.Exists(ldir))
            {
                System.IO.Directory.CreateDirectory(ldir);
            }
            //取路径的掉文件名
            string downloadFileName = downLoadURL.Substring(downLoadURL.LastIndexOf("/") + 1);
            if (downloadFileName.IndexOf("?") > -1)
            {
                downloadFileName = downloadFileName.Substring(0, downloadFileName.IndexOf("?"));
            }

            DirectoryInfo Dir = new DirectoryInfo(ldir);
            if (!Dir.Exists)
            {
                System.IO.Directory.CreateDirectory(ldir);

                //创建文件夹，并设置为可读写
                DirectoryInfo dInfo = new DirectoryInfo(ldir);
                dInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
            }

            string ldest = ldir + @downloadFileName;
            //检查文件是否存在
            if (System.IO.File.Exists(ldest))
            {
                if (new System.IO.FileInfo(ldest).Length == filesize)
                {
                    return ldest;
                }
                else
                {
                    RestPosition = new System.IO.FileInfo(ldest).Length;
                }
            }
            try
            {
                //下载文件
                bool result = DownloadFileHttp(downLoadURL, ldir + @downloadFileName);

                if (result)
                {
                    return ldir + @downloadFileName;
                }
                else
                {
                    Tools.DeleteFolder(ldir);
                    Tools.Log("Loading.of_update", "文件下载失败-下载链接：" + downLoadURL, "down");
                    return "ER-9Http下载失败";
                }
            }
            catch (Exception ex)
            {
                Tools.Log("ER-10文件下载失败", ex.Message, "down");
                return "ER-10Http文件下载失败";
            }
        }
        /// <summary>
        /// Follows the same flow as of_updatehttp, but the local name is as_filename and the
        /// transfer uses the FTP fields set by CheckDown. RestPosition may be set here, but
        /// DownloadFileFtp does not read it.
        /// </summary>
        private string of_updateftp()
        {
            string ldir = Tools.appFolder + "down/";
            if (!System.IO.Directory.Exists(ldir))
            {
                System.IO.Directory.CreateDirectory(ldir);
            }
            //取路径的掉文件名
            string downloadFileName = as_filename;

            DirectoryInfo Dir = new DirectoryInfo(ldir);
            if (!Dir.Exists)
            {
                System.IO.Directory.CreateDirectory(ldir);

                //创建文件夹，并设置为可读写
                DirectoryInfo dInfo = new DirectoryInfo(ldir);
                dInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
            }

            string ldest = ldir + @downloadFileName;
            //检查文件是否存在
            if (System.IO.File.Exists(ldest))
            {
                if (new System.IO.FileInfo(ldest).Length == filesize)
                {
                    return ldest;
                }
                else
                {
                    RestPosition = new System.IO.FileInfo(ldest).Length;
                }
            }
            try
            {
                //下载文件
                bool result = DownloadFileFtp(as_ip, as_filename, as_dir, as_user, as_pass);

                if (result)
                {
                    return ldir + @downloadFileName;
                }
                else
                {
                    Tools.DeleteFolder(ldir);
                    Tools.Log("Loading.of_update", "文件下载失败-下载链接：" + downLoadURL, "down");
                    return "ER-9Ftp下载失败";
                }
            }
            catch (Exception ex)
            {
                Tools.Log("ER-10文件下载失败", ex.Message, "down");
                return "ER-10Ftp文件下载失败";
            }
        }

        /// <summary>
        /// 下载apk
        /// </summary>
        /// <param name="URL">下载URL地址</param>
        /// <param name="fullFileName">下载文件路径和名字</param>
        /// <returns>是否下载成功</returns>
        public bool DownloadFileHttp(string URL, string fullFileName)
        {
            try
            {
                float percent = 0;
                UIText(txt_msg, "开始连接下载服务器...");

                string ApkName = System.IO.Path.GetFileName(fullFileName);

                begindate = System.DateTime.Now;
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(URL);
                // Requests only the bytes from RestPosition onward.
                if (RestPosition != 0)
                {
                    request.AddRange(RestPosition);
                }
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;

                System.IO.Stream st = response.GetResponseStream();
                // OpenOrCreate keeps existing bytes; writing starts at offset 0 unless the seek
                // below moves it to the resume point.
                System.IO.Stream so = new System.IO.FileStream(fullFileName, System.IO.FileMode.OpenOrCreate);

                long totalDownloadedByte = 0;
                if (RestPosition != 0)
                {
                    // The resume is honoured only when Content-Range starts at RestPosition. With
                    // bytes 500-999/1000 and RestPosition 500, the text after "bytes " up to "-"
                    // is 500. The stream then seeks to 500, and both counters gain 500, so a
                    // ContentLength of 500 becomes a total of 1000.
                    string acceptRanges = response.Headers["Content-Range"];
                    if (acceptRanges != null && acceptRanges.StartsWith("bytes"))
                    {
                        acceptRanges = acceptRanges.Substring(6);
                        acceptRanges = acceptRanges.Substring(0, acceptRanges.IndexOf('-'));
                        if (acceptRanges == RestPosition.ToString())
                        {
                            so.Seek(RestPosition, System.IO.SeekOrigin.Begin);
                            totalDownloadedByte = totalDownloadedByte + RestPosition;
                            totalBytes = totalBytes + RestPosition;
                        }
                    }
                    // Reset so that a later download starts from the beginning.
                    RestPosition = 0;
                }

                byte[] by = new byte[1024];

                int osize = st.Read(by, 0, (int)by.Length);
                int osize2 = 0;
                while (osize > 0)
                {
                    // Each chunk is counted and written before the next read; osize2 accumulates
                    // the bytes read in the current speed window.
                    totalDownloadedByte = osize + totalDownloadedByte;
                    so.Write(by, 0, osize);
                    osize = st.Read(by, 0, (int)by.Length);
                    osize2 += osize;

                    // For example, 512000 of 1024000 bytes gives 50.
                    percent = (float)totalDownloadedByte / (float)totalBytes * 100;
                    // The text refreshes at most every half second. Speed is window bytes / 1024 /
                    // elapsed seconds, so 256000 bytes over 0.5 s shows 500 KB/s.
                    if ((System.DateTime.Now - begindate).TotalSeconds > 0.5)
                    {
                        ade_speed = (decimal)osize2 / 1024 / (decimal)((System.DateTime.Now - begindate).TotalSeconds);
                        begindate = System.DateTime.Now;
                        osize2 = 0;
                        UIText(txt_msg, string.Format("{0}\n{1}%  {2}/{3}\n下载速度 {4}KB/s", new object[] { ApkName, percent.ToString("f1"), ((decimal)totalDownloadedByte / 1024 / 1024).ToString("0.##") + "MB", ((decimal)totalBytes / 1024 / 1024).ToString("0.##") + "MB", ade_speed.ToString("0.##") }));

                    }
                    progressBar.Progress = (int)percent;
                }
                so.Close();
                st.Close();
                response.Close();
                request.Abort();
                return true;
            }
            catch (System.Exception ex)
            {
                Tools.Log("Loading.DownloadFile", ex.Message, "down");
                return false;
            }
        }

        /// <summary>
        /// Connects on port 21 with root /, changes into dir and checks that the remote size is
        /// positive. It then downloads filename into down/ under the same name, reporting progress
        /// through FTPProgress. Each failing step shows its own message and returns false.
        /// </summary>
        public bool DownloadFileFtp(string ip, string filename, string dir, string user, string pass)
        {

            string ldir = Tools.appFolder + "down/";
            if (!System.IO.Directory.Exists(ldir))
            {
                System.IO.Directory.CreateDirectory(ldir);
            }

            UIText(txt_msg, "开始连接下载服务器...");
            FTPClient ftp = new FTPClient(ip, "/", user, pass, 21);
            if (!ftp.Connect())
            {
                UIText(txt_msg, "文件服务器连接失败");
                return false;
            }
            if (!ftp.ChDir(dir))
            {
                UIText(txt_msg, "下载失败,指定目录不存在");
                return false;
            }

            ftp.ChDir(dir);

            UIText(txt_msg, "开始下载，请稍后...");
            if (ftp.GetFileSize(filename) <= 0)
            {
                UIText(txt_msg, "下载失败,指定文件不存在");
                return false;
            }

            // Opens the first speed window for FTPProgress.
            begindate = DateTime.Now;
            if (!ftp.DownLoad(ldir, filename, filename, new FTPClient.dg_FTPprogress(FTPProgress)))
            {
                UIText(txt_msg, string.Format("{0}下载失败", filename));
                return false;
            }
            ftp.DisConnect();
            return true;
        }

        /// <summary>
        /// GetResponse throws for HTTP error statuses, and any exception maps to -1. A response
        /// without Content-Length also reports -1, so CheckDown skips that server.
        /// </summary>
        public long CheckHttpFile(string url)
        {
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                long totalBytes = response.ContentLength;
                return totalBytes;
            }
            catch
            {
                return -1;
            }

        }

        /// <summary>
        /// Returns the remote size of filename. It gives -1 if connecting, changing into dir, or
        /// reading a positive size fails.
        /// </summary>
        public long CheckFtpFile(string ip, string user, string pass, string dir, string filename)
        {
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
            long result = ftp.GetFileSize(filename);
            if (result <= 0)
            {
                return -1;
            }
            return result;
        }

        /// <summary>
        /// Treats ai_Percent as tenths of a percent (0 to 1000). A value of 457 sets the bar to 45
        /// and shows 45.7%. Downloaded MB is estimated as TotalLength × ai_Percent / 1000 rather
        /// than counted. Speed uses the ThisDownLength values summed since the last refresh, at
        /// most once per second.
        /// </summary>
        private void FTPProgress(int ai_Percent, FTPClient ftp)
        {
            progressBar.Progress = ai_Percent / 10;
            downlength += ftp.ThisDownLength;
            if ((System.DateTime.Now - begindate).TotalSeconds > 1)
            {
                ade_speed = (decimal)downlength / 1024 / (decimal)(System.DateTime.Now - begindate).TotalSeconds;
                begindate = System.DateTime.Now;
                downlength = 0;
                UIText(txt_msg, string.Format("{0}\n{1}%  {2}/{3}\n下载速度 {4}KB/s", new object[] { as_filename, ((decimal)ai_Percent / 10).ToString("0.0"), ((decimal)ftp.TotalLength / 1024 / 1024 * ai_Percent / 1000).ToString("0.##") + "MB", ((decimal)ftp.TotalLength / 1024 / 1024).ToString("0.##") + "MB", ade_speed.ToString("0.##") }));
            }

        }


        //覆写返回键
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back shows a dialog. The negative button only closes it, and the positive button
            // exits the app through Tools.EXIT.
            if (keyCode == Keycode.Back)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("获取数据过程不能退出程序");
                builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs args) => { return; });
                builder.SetPositiveButton("强行退出", (object sender, DialogClickEventArgs args) =>
                {
                    Tools.EXIT(this);
                });
                BaseActivity.UIBuilderShow(this, builder);
                return false;
            }
            else return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Catches Back before normal dispatch, without filtering by key action, and shows the same
        /// exit-confirm dialog as OnKeyDown.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("获取数据过程不能退出程序");
                builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs args) => { return; });
                builder.SetPositiveButton("强行退出", (object sender, DialogClickEventArgs args) =>
                {
                    Tools.EXIT(this);
                });
                BaseActivity.UIBuilderShow(this, builder);
                return false;
            }
            else return base.DispatchKeyEvent(e);
        }
    }
}
