/*
 * Runs the main menu screen shown after login. It builds a grid of menu tiles from
 * AppMenu.PdaMenuAdapter and wires a title bar with exit, back-to-login and exception-report
 * actions. It then checks for local product data and for app updates. OnCreate works in a fixed
 * order: layout and title-bar handlers, local tables, the menu grid, then a login check that
 * leaves for LoginActivity when SqliteHelper.as_online is empty, and only after that the
 * product-data prompt and the update checks. Update details come from an "UpFiles" intent extra if
 * one is present, otherwise from GetUpdateInfo's HTTP query, and also from a background ERP
 * request once three hours have passed since Tools.LoginDate. ReportException collects database
 * files and recent log files and sends them through UploadException to an FTP server, stopping at
 * the first failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Threading;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Newtonsoft.Json.Linq;

namespace erp.print
{
    /// <summary>
    /// Listing keyboard, orientation and screen-size changes makes Android keep this activity alive
    /// on rotation instead of recreating it, so OnCreate's prompts and background checks do not run
    /// again.
    /// </summary>
    [Activity(Label = "条码仓储系统", ConfigurationChanges = (Android.Content.PM.ConfigChanges.KeyboardHidden | 
        Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize))]
    public class MainActivity : BaseActivity
    {
        /// <summary>
        /// Created in OnCreate and also used from the background update and upload threads to show
        /// and hide progress messages.
        /// </summary>
        private TitleBar menu;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Android requires window features to be requested before SetContentView, so this call
            // must stay above the layout call.
            RequestWindowFeature(WindowFeatures.NoTitle);
            //弹处菜单
            SetContentView(Resource.Layout.Activ_erp_menu);
            var tv_user = FindViewById<TextView>(Resource.Id.tv_ActivMain_UserName);
            var tv_company = FindViewById<TextView>(Resource.Id.tv_ActivMain_CompanyName);
            // Package info is read once here. VersionName feeds the user label and VersionCode is
            // later captured by the three-hour background update thread.
            var pInfo = this.PackageManager.GetPackageInfo(this.PackageName, (PackageInfoFlags)0);            
            string vername = pInfo.VersionName;
            // In a debug build the shown version gets a debug suffix, e.g. "1.2" becomes "1.2
            // debug版本".
            if (Tools.IsApkInDebug(this))
            {
                vername += " debug版本";
            }
            tv_user.Text = ErpEntity.UserName + "\n版本: " + vername;
            // The three labels map in order to Menu1_Click, Menu2_Click and Menu3_Click below.
            menu = new TitleBar(this, "条码仓储系统", new string[3] { "退出", "返回登陆", "上报异常" });
            menu.Menu1_Click += (object o, EventArgs e) =>
            {
                Tools.EXIT(this);
            };
            // Overwrites the saved "logindate" setting in group "default" with the time 30 days
            // before now, formatted yyyy-MM-dd HH:mm:ss. It then opens LoginActivity and closes
            // this screen. The back button's confirm dialog repeats the same steps.
            menu.Menu2_Click += (object o, EventArgs e) =>
            {
                string as_group = "default";
                string ls_key = "logindate";
                DateTime ldt_Today = DateTime.Now;
                ldt_Today = ldt_Today.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(as_group, ls_key, ldt_Today.ToString("yyyy-MM-dd HH:mm:ss"), "");
                StartActivity(new Intent(this, typeof(LoginActivity)));
                Finish();
            };
            // Only the confirm button starts ReportException, which does its work on its own
            // thread. The cancel button just closes the dialog.
            menu.Menu3_Click += (object o, EventArgs e) =>
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);

                builder.SetTitle("提示:");

                builder.SetMessage("确认上报程序异常信息吗?\r\n此功能仅在程序不能正常运行的情况下使用.");

                builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs ea) =>
                {
                    ReportException();
                });

                builder.SetNeutralButton("取消", (object sender, DialogClickEventArgs ea) =>
                {

                });
                UIBuilderShow(this, builder);
            };
            // SetCancelable(false) below means the logout dialog can only be closed through one of
            // its two buttons.
            menu.Back_Click += (object o, EventArgs e) =>
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);

                builder.SetTitle("提示:");

                builder.SetMessage("确认退出登录吗?");

                builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs ea) =>
                {
                    string as_group = "default";
                    string ls_key = "logindate";
                    DateTime ldt_Today = DateTime.Now;
                    ldt_Today = ldt_Today.AddDays(-30);
                    baseclass.MysysSet.of_SetMySysSet(as_group, ls_key, ldt_Today.ToString("yyyy-MM-dd HH:mm:ss"), "");
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                    Finish();
                });
                builder.SetNeutralButton("取消", (object sender, DialogClickEventArgs ea) =>
                {

                });

                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            };
            // Runs before the company-name setting read and the goodsno count further down.
            SqlCreateAllTable.CreateAll();
            tv_company.Text = baseclass.MysysSet.of_GetMySysSet("company", "companyname");
            GridView gridview = FindViewById<GridView>(Resource.Id.gridview_ActivMain);
            List<AppMenu.MainInfo> m_lst = new List<AppMenu.MainInfo>();
            // Copies menu entries into m_lst in order. The first entry with an empty MenuName, or
            // with a ClassName that Tools.Typen cannot resolve, shows an alert and ends the loop,
            // so no later entries appear.
            for (int a = 0; a < AppMenu.PdaMenuAdapter.Count; a++)
            {
                AppMenu.MainInfo sweep = AppMenu.PdaMenuAdapter[a];
                if (string.IsNullOrEmpty(sweep.MenuName))
                {
                    ShowAlter(this, string.Format("无法加载菜单,菜单名为空,菜单类型{0},", sweep.ClassName), "提示：");
                    break;
                }

                if (Tools.Typen(sweep.ClassName) == null)
                {
                    ShowAlter(this, string.Format("无法加载菜单,系统未找到该菜单,菜单类型{0},", sweep.ClassName), "提示：");
                    break;

                }

                // An icon name with no matching resource is replaced with the default icon name.
                // The change is written back into the shared AppMenu.PdaMenuAdapter entry, so the
                // adapter reads the fixed name too.
                if (Tools.GetResourceID(this, sweep.IconName) == 0)
                {
                    AppMenu.PdaMenuAdapter[a].IconName = "purchase_96px";
                }
                m_lst.Add(AppMenu.PdaMenuAdapter[a]);

            }
            // Reached when the first entry fails a check or when PdaMenuAdapter is empty.
            if (m_lst.Count == 0)
            {
                ShowAlter(this, string.Format("{0}的{1},你没有任何菜单权限,请先设置相应权限再使用", ErpEntity.ComName, ErpEntity.UserName), "提示：");
            }



            gridview.Adapter = new MainGeidAdapter(this, m_lst);



            gridview.ItemClick += Gridview_ItemClick;
            // With no online setting the user goes back to LoginActivity. The return skips the
            // product-data prompt and all update checks below.
            if (string.IsNullOrEmpty(baseclass.SqliteHelper.as_online))
            {
                Intent to_Activity = new Intent();
                to_Activity.SetClass(this.ApplicationContext, typeof(LoginActivity));
                this.StartActivity(to_Activity);                
                this.Finish();
                return;
            }
            // li_goo stays 0 when the goodsno table does not exist, so a missing table and an
            // empty table both lead to the download prompt.
            int li_goo = 0;
            if (baseclass.SqliteHelper.of_ExistTable("goodsno"))
            {
                 li_goo= baseclass.SqliteHelper.ExecuteScalarNum("select count(goo_code) from goodsno");
            }
            if (li_goo <= 0)
            {

                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("提示:");
                builder.SetMessage("使用前必须先下载产品资料,点击确定前往下载页面.");
                // The confirm button opens BillDownActivity without finishing this screen. The
                // other button exits the app through Tools.EXIT.
                builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs ea) =>
                {                  
                    Intent intent = new Intent();
                    intent.SetClass(this.ApplicationContext, typeof(BillDownActivity));
                    this.StartActivity(intent);                    
                });
                builder.SetNeutralButton("退出", (object sender, DialogClickEventArgs ea) =>
                {
                    Tools.EXIT(this);
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            }

            // UpFiles is a JSON array handed over by the starting activity. An empty array "[]" is
            // treated the same as no extra.
            string UpFiles = Intent.GetStringExtra("UpFiles");
            DataTable ldt_UpFiles = null;
            if (!string.IsNullOrEmpty(UpFiles) && UpFiles != "[]")
            {
                ldt_UpFiles = baseclass.Json.JsonToDataTable(UpFiles, "json");
            }

            if (ldt_UpFiles != null && ldt_UpFiles.Rows.Count > 0)
            {
                // Only the first row of the update table is read. A missing column gives an empty
                // string.
                string filename = baseclass.gydatatable.of_GetData(ldt_UpFiles, 0, "filename", "");
                string filesize = baseclass.gydatatable.of_GetData(ldt_UpFiles, 0, "filesize", "");
                string ver = baseclass.gydatatable.of_GetData(ldt_UpFiles, 0, "ver", "");
                string memo = baseclass.gydatatable.of_GetData(ldt_UpFiles, 0, "memo", "");
                string ismust = baseclass.gydatatable.of_GetData(ldt_UpFiles, 0, "ismust", "");
                // Converts bytes to megabytes with up to two decimals, e.g. "5242880" gives "5MB"
                // and "1572864" gives "1.5MB".
                filesize = (baseclass.GyConvert.of_ToDecimal(filesize) / 1024 / 1024).ToString("0.##") + "MB";

                if (!string.IsNullOrEmpty(filename))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("更新提示：");
                    builder.SetMessage(string.Format("有新的更新包点击确定下载更新，确定更新吗？\n{0}\n大小:{1}版本:{2}\n更新说明:{3}",
                        filename, filesize, ver, memo));
                    // Passes the same UpFiles JSON on to DownloadActivity, plays the slide
                    // animation and finishes this screen.
                    builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs ea) =>
                    {
                        Intent to_Activity = new Intent();
                        Bundle b = new Bundle();
                        b.PutString("UpFiles", UpFiles);
                        to_Activity.PutExtras(b);
                        to_Activity.SetClass(this, typeof(DownloadActivity));
                        this.StartActivity(to_Activity);
                        this.OverridePendingTransition(Resource.Animation.in_rightleft, Resource.Animation.out_rightleft);
                        Finish();
                    });
                    // The cancel button is added only when ismust is not "Y". Combined with
                    // SetCancelable(false), a mandatory update leaves only the confirm button.
                    if (ismust != "Y")
                        builder.SetNeutralButton("取消", (object sender, DialogClickEventArgs ea) =>
                        {

                        });
                    builder.SetCancelable(false);
                    UIBuilderShow(this, builder);
                }


            }
            else
            {
                // The HTTP update query runs only when no UpFiles rows were passed in.
                GetUpdateInfo();
            }

            //距上次检查超过3小时时访问后台.
            if ((DateTime.Now - Tools.LoginDate).TotalHours > 3)
            {
                // Syncs goods data through BillUpdate.SyncGoodsNo(100). It then sends a
                // "T-getupdatefiles" request whose one-row table carries the app id, the local
                // VersionCode, a hand-held flag and the stored comname setting.
                new Thread(new ThreadStart(delegate
                {
                    Tools.LoginDate = DateTime.Now;
                    menu.ShowMessage("正在检查更新,请稍后...");
                    BillUpdate.SyncGoodsNo(100);
                    string as_comname = baseclass.MysysSet.of_GetMySysSet("default", "comname");
                    DataTable ldt_resvcom = new DataTable();
                    ldt_resvcom = baseclass.gydatatable.of_AddColumn(ldt_resvcom, "appid", "padbarcode");
                    ldt_resvcom = baseclass.gydatatable.of_AddColumn(ldt_resvcom, "clientver", pInfo.VersionCode.ToString());
                    ldt_resvcom = baseclass.gydatatable.of_AddColumn(ldt_resvcom, "appcomname", "gardalin");
                    ldt_resvcom = baseclass.gydatatable.of_AddColumn(ldt_resvcom, "ishand", "Y");
                    ldt_resvcom = baseclass.gydatatable.of_AddColumn(ldt_resvcom, "comname", as_comname);
                    string ls_return = baseclass.ERPcommClient.Client_YW.SendText("T-getupdatefiles", ldt_resvcom);
                    DataTable ldt_return;
                    string as_msg;
                    // If the reply cannot be read, the progress message is hidden, the returned
                    // message is toasted and no update dialog is shown.
                    if (!baseclass.ERPcommClient.Client_YW.GetDataTableReturn(ls_return, out ldt_return, out as_msg))
                    {
                        menu.HideMessage();
                        UIToast(as_msg);
                        return;
                    }
                    menu.HideMessage();
                    // filename, filesize and ver come from the first row of the "updatefiles"
                    // table. memo and ismust are read from the first row of the full reply table.
                    DataTable _UpFiles = baseclass.ERPcommClient.GetSelectTable(ldt_return, "updatefiles");
                    //要下载的包名
                    string filename = baseclass.gydatatable.of_GetData(_UpFiles, 0, "filename", "");
                    string filesize = baseclass.gydatatable.of_GetData(_UpFiles, 0, "filesize", "");
                    string ver = baseclass.gydatatable.of_GetData(_UpFiles, 0, "ver", "");
                    string memo = baseclass.gydatatable.of_GetData(ldt_return, 0, "memo", "");
                    string ismust = baseclass.gydatatable.of_GetData(ldt_return, 0, "ismust", "");
                    filesize = (baseclass.GyConvert.of_ToDecimal(filesize) / 1024 / 1024).ToString("0.##") + "MB";


                    // An empty filename in the reply means no newer package, and the user is told
                    // the app is current.
                    if (string.IsNullOrEmpty(filename))
                    {

                        ShowAlter(this, "当前程序已是最新版本", "提示：");
                        return;
                    }

                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("更新提示：");
                    builder.SetMessage(string.Format("有新的更新包点击确定下载更新，确定更新吗？\n{0}\n大小:{1}版本:{2}\n更新说明:{3}",
                    filename, filesize, ver, memo));
                    builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs ea) =>
                    {
                        Intent to_Activity = new Intent();
                        Bundle b = new Bundle();
                        // The chosen file table is serialized back to JSON under the "UpFiles"
                        // key, the same form OnCreate reads from its own intent extra.
                        b.PutString("UpFiles", baseclass.Json.DataTableToJson(_UpFiles));
                        to_Activity.PutExtras(b);
                        to_Activity.SetClass(this, typeof(DownloadActivity));
                        this.StartActivity(to_Activity);
                        this.OverridePendingTransition(Resource.Animation.in_rightleft, Resource.Animation.out_rightleft);
                        Finish();
                    });
                    if (ismust != "Y")
                        builder.SetNeutralButton("取消", (object sender, DialogClickEventArgs ea) =>
                        {

                        });
                    builder.SetCancelable(false);
                    UIBuilderShow(this, builder);
                })).Start();
            }

        }

        /// <summary>
        /// Queries the update service over HTTP on a background thread, sending company, user, app
        /// id, version name and version code as query parameters. It returns without any message
        /// when the reply is empty, starts with "-1", is not valid JSON, has errcode other than
        /// "0", or offers a version that is not newer.
        /// </summary>
        private void GetUpdateInfo()
        {
            new Thread(new ThreadStart(delegate
            {
                PackageInfo pInfo = this.PackageManager.GetPackageInfo(this.PackageName, (PackageInfoFlags)0);
                string comname = ErpEntity.ComName;
                string username = ErpEntity.UserName;
                string appid = "padbarcode"; //与版本升级表的appid一致
                string vername = pInfo.VersionName;
                string vercode = pInfo.VersionCode.ToString();

                string url = string.Format("http://update.example/apperp/cusqrcode/update.ashx?comname={0}&appid={1}&vername={2}&vercode={3}&username={4}",
                   comname, appid, vername, vercode, username);
                string ls_return = Tools.HttpGet(url);
                if (string.IsNullOrEmpty(ls_return)||ls_return.StartsWith("-1"))
                {
                    return;
                }


                JObject o = null;
                try
                {
                    o = JObject.Parse(ls_return);
                }
                catch
                {
                    
                    return;
                }

                // A missing key gives null through the ?. operator. A missing errcode therefore
                // fails the "0" check below.
                string errcode = o["errcode"]?.ToString();
                string filename = o["filename"]?.ToString();
                string filesize = o["filesize"]?.ToString();
                string ver = o["ver"]?.ToString();
                string memo = o["memo"]?.ToString();
                string ismust = o["ismust"]?.ToString();
                string downloadurl = o["downloadurl"]?.ToString();

                if (errcode != "0")
                {
                    
                    return;
                }

                // Both values convert with a default of 0. A local vercode of 12 with ver "13"
                // shows the dialog. ver "12", or a missing or non-numeric ver (which becomes 0),
                // returns quietly.
                if (baseclass.GyConvert.of_ToInt32(vercode, 0) >= baseclass.GyConvert.of_ToInt32(ver, 0))
                {
                    return;
                }
                filesize = (baseclass.GyConvert.of_ToDecimal(filesize) / 1024 / 1024).ToString("0.##") + "MB";

                string as_msg = "有新的更新包点击确定下载更新.\n确定更新吗?";
                // A mandatory update switches to the message saying the update must be installed
                // to keep using the app.
                if (ismust == "Y")
                {
                    as_msg = "有新的更新包点击确定下载更新.\n必须安装更新才能继续使用此软件.";
                }
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);

                builder.SetTitle("更新提示：");
                // memo is URL-decoded as UTF-8 before display, so encoded text in the reply shows
                // as readable characters.
                builder.SetMessage(string.Format("{0}\n文件:{1}\n大小:{2} 版本:{3}\n更新说明:{4}", 
                    as_msg,filename, filesize, ver, Tools.UrlDecode(memo, System.Text.Encoding.UTF8)));

                builder.SetNegativeButton("确定", (object sender, DialogClickEventArgs ea) =>
                {
                    Intent to_Activity = new Intent();
                    Bundle b = new Bundle();
                    // This path hands DownloadActivity a "downloadurl" extra instead of the
                    // "UpFiles" JSON used by the other two update paths.
                    b.PutString("downloadurl", downloadurl);
                    to_Activity.PutExtras(b);
                    to_Activity.SetClass(this, typeof(DownloadActivity));
                    this.StartActivity(to_Activity);
                    this.OverridePendingTransition(Resource.Animation.in_rightleft, Resource.Animation.out_rightleft);
                    Finish();
                });

                if (ismust != "Y")
                    builder.SetNeutralButton("取消", (object sender, DialogClickEventArgs ea) =>
                    {

                    });

                builder.SetCancelable(false);
                UIBuilderShow(this, builder);

            })).Start();
        }
        /// <summary>
        /// Runs the whole report on a background thread. A blank company or user name falls back to
        /// the values stored in the "default" settings group.
        /// </summary>
        private void ReportException()
        {
            new Thread(new ThreadStart(delegate
            {
                string comname = ErpEntity.ComName;
                string username = ErpEntity.UserName;
                string MEID = Tools.GetMEID(this);
                if (string.IsNullOrEmpty(comname))
                    comname = baseclass.MysysSet.of_GetMySysSet("default", "comname");
                if (string.IsNullOrEmpty(username))
                    username = baseclass.MysysSet.of_GetMySysSet("default", "username");

                // Collects .db files from the top level of dbDir and from its per-company
                // subfolder. Union drops any path that appears in both lists.
                string[] dbFiles = Directory.GetFiles(baseclass.SqliteHelper.dbDir, "*.db", SearchOption.TopDirectoryOnly);
                string[] dbFiles2 = Directory.GetFiles(baseclass.SqliteHelper.dbDir+comname+"/", "*.db", SearchOption.TopDirectoryOnly);
                string[] dbFiles3 = dbFiles.Union(dbFiles2).ToArray();
                // Each UploadException call has already shown its own error on failure. Returning
                // here stops the log uploads as well.
                if (!UploadException("sqlite", "sqlite", dbFiles3, comname, MEID))
                    return;

                // CreateDirectory does nothing when the folder already exists. It ensures
                // GetDirectories has a folder to list.
                Directory.CreateDirectory("/sdcard/gardalin/");
                string[] sqliteLog = Directory.GetDirectories("/sdcard/gardalin/", "*.*", SearchOption.TopDirectoryOnly);
                foreach (string folder in sqliteLog)
                {
                    // Takes the last path segment of each subfolder as a date. Folders more than 6
                    // days old are skipped, e.g. a folder dated 10 days ago is not uploaded.
                    string foldername = folder.Substring(folder.Replace('\\', '/').LastIndexOf('/') + 1);
                    DateTime ldt_date = baseclass.GyConvert.of_ToDatetime(foldername);
                    if ((DateTime.Now - ldt_date).TotalDays > 6)
                    {
                        continue;
                    }
                    string[] logFiles = Directory.GetFiles(folder, "*.txt", SearchOption.TopDirectoryOnly);
                    if (!UploadException("sqlitelog", "sqlitelog", logFiles, comname, MEID))
                        return;
                }

                // Repeats the same date-filtered upload for a second log root, sent under the
                // "log" type.
                Directory.CreateDirectory("/sdcard/erp/stor/log/");
                string[] log = Directory.GetDirectories("/sdcard/erp/stor/log/", "*.*", SearchOption.TopDirectoryOnly);
                foreach (string folder in log)
                {
                    string foldername = folder.Substring(folder.Replace('\\', '/').LastIndexOf('/') + 1);
                    DateTime ldt_date = baseclass.GyConvert.of_ToDatetime(foldername);
                    if ((DateTime.Now - ldt_date).TotalDays > 6)
                    {
                        continue;
                    }
                    string[] logFiles = Directory.GetFiles(folder, "*.txt", SearchOption.TopDirectoryOnly);
                    if (!UploadException("log", "log", logFiles, comname, MEID))
                        return;
                }

                // This success alert is reached only after the database files and both log groups
                // have uploaded without a failure.
                ShowAlter(this, "异常信息已上报!", "提示：");
            })).Start();
        }
        /// <summary>
        /// Uploads files one at a time, opening a fresh FTP connection for each file. The remote
        /// path is pdaexception/&lt;today&gt;/&lt;comname&gt;/&lt;meid&gt;/&lt;subfolder&gt;.
        /// Returns false on the first connect, directory or upload failure and true once every file
        /// is done or skipped.
        /// </summary>
        private bool UploadException(string ExceptionType, string FolderName, string[] FileList, string comname, string meid)
        {
            // 1-based counter shown in the progress text. It also advances for files skipped
            // because they already exist on the server.
            int currentNumb = 1;
            foreach (string file in FileList)
            {
                menu.ShowMessage("正在连接文件服务器，请稍后...");
                // The name of the file's parent folder. When it parses as a date, the remote
                // subfolder becomes FolderName/yyyy-MM-dd of that date. Otherwise the remote
                // subfolder is FolderName alone, as for .db files.
                string folder =System.IO.Path.GetDirectoryName(file).Substring(System.IO.Path.GetDirectoryName(file).Replace('\\', '/').LastIndexOf('/') + 1);
                string remoteSubFolder = FolderName;
                 DateTime ldt_bill_date;
                 if (DateTime.TryParse(folder, out ldt_bill_date))
                 {
                     remoteSubFolder = FolderName + "/" + ldt_bill_date.ToString("yyyy-MM-dd");
                 }
                string remoteFolerpath = "pdaexception/"+DateTime.Now.ToString("yyyy-MM-dd")+ "/" + comname + "/" + meid + "/" + remoteSubFolder;
                FTPClient ftpClient = new FTPClient("files.example", "/", "<ftp-user>", "<ftp-password>", 21);
                if (!ftpClient.Connected)
                {
                    menu.HideMessage();
                    ShowAlter(this, "文件服务器连接失败", "提示：");
                    return false;
                }
                // When changing into the folder fails, the folder is created. The ChDir that
                // follows then makes it the working directory for the size check and upload.
                if (!ftpClient.ChDir(remoteFolerpath))//目录不存在则建立 
                {
                    if (!ftpClient.MkDir(remoteFolerpath))
                    {
                        menu.HideMessage();
                        ShowAlter(this, "在文件服务器创建指定目录失败", "提示：");
                        return false;
                    }
                }
                ftpClient.ChDir(remoteFolerpath);         //设置FTP工作目录 

                String sourcefilename = System.IO.Path.GetFileName(file);
                menu.ShowMessage(string.Format("开始上传第{0}张照片，请稍后...",currentNumb));
                // A file with the same name and a non-zero size already in the remote folder is
                // skipped. Running the report again therefore does not send it a second time.
                if (ftpClient.GetFileSize(sourcefilename) > 0) //文件已经存在服务器上时不重复上传
                {
                    ftpClient.DisConnect();
                    currentNumb++;
                    continue;
                }
                // FTPProgress is called during the upload to update the progress message.
                if (ftpClient.UpLoad(file, FTPProgress) == false) //上传图片文件,并能显示进度
                {
                    menu.HideMessage();
                    menu.ShowMessage(string.Format("第{0}张照片上传失败", currentNumb));
                    return false;
                }
                ftpClient.DisConnect();
                currentNumb++;
            }
            menu.HideMessage();
            return true;
        }
        /// <summary>
        /// Divides the reported value by ten and shows one decimal, e.g. 456 becomes "已上传45.6%".
        /// </summary>
        private void FTPProgress(int ai_Percent, FTPClient ftp)
        {
            //处理上传进度条
            menu.ShowMessage(string.Format("已上传{0}%", (ai_Percent / 10.00M).ToString("0.0")));

        }
        /// <summary>
        /// Looks up the clicked entry in AppMenu.PdaMenuAdapter by grid position, resolves its
        /// ClassName with Tools.Typen, opens that activity and closes the menu.
        /// </summary>
        void Gridview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AppMenu.MainInfo item = AppMenu.PdaMenuAdapter[e.Position];
            Intent to_Activity = new Intent();
            to_Activity.SetClass(this.ApplicationContext, Tools.Typen(item.ClassName));
            this.StartActivity(to_Activity);
            Finish();

        }   
        /// <summary>
        /// For the Back key this returns without calling the base handler, so the base class's back
        /// behaviour does not run here. Leaving the screen goes through the title bar's logout
        /// confirmation instead.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            //拦截返回键 
            if (keyCode == Keycode.Back)
            {
                return false;
            }

            return base.OnKeyDown(keyCode, e);
        }
    }
    /// <summary>
    /// Grid adapter over the filtered menu list. Count and the indexer read straight from that
    /// list, and GetItemId returns the position itself.
    /// </summary>
    public class MainGeidAdapter : BaseAdapter<AppMenu.MainInfo>
    {
        List<AppMenu.MainInfo> list;
        private Context context;
        private Activity activity;
        public MainGeidAdapter(Activity activity,List<AppMenu.MainInfo> as_list)
        {
            context = activity;
            this.activity = activity;
            list = as_list;
        }
        public override AppMenu.MainInfo this[int position]
        {
            get
            {

                return list[position];
            }
        }
        public override int Count
        {
            get
            {
                return list.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {

            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        /// <summary>
        /// Reuses convertView when the grid supplies one and inflates the tile layout otherwise. It
        /// then fills the icon and the caption from the entry at the given position.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View view = null;
            if (convertView == null)
            {
                LayoutInflater mInflater = LayoutInflater.From(context);
                view = mInflater.Inflate(Resource.Layout.activ_erp_menu_item, null);

            }
            else
            {
                view = convertView;
            }

            ImageView MenuImage = view.FindViewById<ImageView>(Resource.Id.img_utemmenu);
            TextView MenuName = view.FindViewById<TextView>(Resource.Id.tv_othermenuname);
            TextView MenuRecNum = view.FindViewById<TextView>(Resource.Id.tv_recnum);
            AppMenu.MainInfo item = list[position];
            // Menu names longer than five characters get text size 12.
            if (item.MenuName.Length > 5)
            {
                MenuName.TextSize = 12;
            }
            // Icon names with no matching resource were already replaced with the default icon in
            // MainActivity.OnCreate before the list reached this adapter.
            MenuImage.SetBackgroundResource(Tools.GetResourceID(activity, item.IconName));
            // DisplayName is preferred when it is set, otherwise the tile falls back to MenuName.
            string as_DisplayName = item.DisplayName;
            if (string.IsNullOrEmpty(as_DisplayName))
            {
                as_DisplayName = item.MenuName;
            }
            MenuName.Text = as_DisplayName;
            view.SetPadding(2, 4, 2, 5);
            return view;

        }
    }
}
