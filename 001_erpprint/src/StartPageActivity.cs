/*
 * Launcher splash screen that checks permissions, prepares local settings, shows an optional
 * splash image, and then sends the device to registration or login. After the permission check,
 * OnCreate starts three threads. One runs Tools.Of_DownLoadAdImg; GetRegistration connects to an
 * ERP server, queries this device's registrations, and caches each company's user groups and users
 * in local tables; HandleStatus polls the shared status field. GetRegistration sets status when it
 * reaches a result, and HandleStatus opens RegisterActivity, opens LoginActivity, or stops
 * accordingly. ShowStatus relays progress text from the worker threads to the welcome label.
 */
using System;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using baseclass;
using erp.print;
using Java.Util;
using System.IO;

namespace erp.print
{
    /// <summary>
    /// MainLauncher makes this the entry activity. NoHistory removes it from the back stack once
    /// the user leaves it, and the splash theme is shown while it loads.
    /// </summary>
    [Activity(Label = "@string/app_name", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize,
        MainLauncher = true, NoHistory = true, Icon = "@mipmap/icon9", Theme = "@style/Theme.Splash")]     // theme设置启动画面
    public class StartPageActivity : BaseActivity
    {
        // 设置界面内容 TextView
        private TextView txt_Version;
        private TextView txt_countdown;
        private TextView txt_welcome;
        private ImageView img_background;
        private string defaultcomname = "";
        /// <summary>
        /// Replaced in OnCreate with the app name; it is also the last progress text shown before
        /// status becomes 0.
        /// </summary>
        private string WelcomeStr = "欢迎使用生产管理系统"; //用于通告显示
        /// <summary>
        /// Written by GetRegistration's thread and read by HandleStatus's polling loop. -99 means
        /// still checking, -1 unregistered, 0 ready, -8 a connection or download failure, and -9
        /// another server error.
        /// </summary>
        private int status = -99;//-99显示信息-1注册提示0正常

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Startpage);
            PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
            string version = info.VersionName;
            var appname = Resources.GetText(Resource.String.appname);
            var appdep = Resources.GetText(Resource.String.appdepartment);
            var appurl = Resources.GetText(Resource.String.appurl);
            WelcomeStr = "欢迎使用 " + appname;
            // 获取 TextView 显示
            txt_Version = FindViewById<TextView>(Resource.Id.txt_version);
            txt_countdown = FindViewById<TextView>(Resource.Id.txt_countdown);
            txt_welcome = FindViewById<TextView>(Resource.Id.txt_welcome);
            img_background = FindViewById<ImageView>(Resource.Id.img_background);
            txt_welcome.Text = WelcomeStr;
            UIVisibility(txt_countdown, ViewStates.Gone);
            defaultcomname = Intent.GetStringExtra("defaultcomname") == null ? "" : Intent.GetStringExtra("defaultcomname");
            // Gives MysysSet the shared database connection before the settings calls below.
            MysysSet.dbConn = BaseSql.baseDBConnect;


            // Without permissions nothing else in OnCreate runs. The dialog either restarts this
            // activity (确定, wired as the negative button) or exits the app (取消, wired as the
            // positive button).
            var grantPermissions = Tools.CheckPermission(this);
            if (!grantPermissions)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("请开通相关权限，否则无法正常使用本应用！\n点击确定重新进入，点击取消退出程序");
                builder.SetNegativeButton("确定", delegate
                {
                    StartActivity(new Intent(this, typeof(StartPageActivity)));
                    Finish();
                    return;
                });
                builder.SetPositiveButton("取消", delegate
                {
                    Tools.EXIT(this);
                    return;
                });
                UIBuilderShow(this, builder);
                return;
            }

            // The device ID is stored as app/id, passed to GetRegistration, and shown in the
            // version text.
            string deviceId = Tools.GetMEID(this);
            baseclass.MysysSet.CreateSysParamTable();
            baseclass.MysysSet.of_SetMySysSet("app", "id", deviceId, "");
            //判断广告是否存在
            var ImgPath = "/sdcard/erp/stor/splashscreen/";
            string filename = baseclass.MysysSet.of_GetMySysSet("ad", "filename");
            if (String.IsNullOrEmpty(filename))
            {
                filename = "splash_screen.png";
            }
            if (!Directory.Exists(ImgPath))
            {
                Directory.CreateDirectory(ImgPath);
            }
            // The joined path has a doubled slash, for example
            // /sdcard/erp/stor/splashscreen//splash_screen.png, which the file system reads as one
            // separator. A found image clears the welcome text; otherwise a non-empty ad/msg
            // setting replaces it.
            if (System.IO.File.Exists($"{ImgPath}/{filename}"))
            {
                baseclass.MysysSet.of_SetMySysSet("ad", "ver", "20080808", "");
                Bitmap myBitmap = GetLoacalBitmap($"{ImgPath}/{filename}");
                img_background.SetImageBitmap(myBitmap);
                txt_welcome.Text = "";
            }
            else
            {
                string msg = baseclass.MysysSet.of_GetMySysSet("ad", "msg");
                if (!String.IsNullOrEmpty(msg))
                {
                    txt_welcome.Text = msg;
                }
            }
            //下载广告图片
            new System.Threading.Thread(new System.Threading.ThreadStart(Tools.Of_DownLoadAdImg)).Start();
            //展示版本信息
            txt_Version.Text = $"{appdep}\n{appurl}\nVersion: {version} 设备ID:{deviceId}";
            //获取注册信息
            new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(GetRegistration)).Start(deviceId);
            //根据状态跳转到登录或注册页面
            new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(HandleStatus)).Start();
        }

        /// <summary>
        /// Called from worker threads. It sleeps 200 ms so each message stays visible briefly, then
        /// posts the text to the UI thread, so every progress step adds at least 200 ms.
        /// </summary>
        private void ShowStatus(string msg)
        {
            System.Threading.Thread.Sleep(200);
            // The view lookup runs on the calling worker thread; only the Text assignment is
            // posted to the UI thread.
            TextView txt_welcome = FindViewById<TextView>(Resource.Id.txt_welcome);
            RunOnUiThread(() =>
            {
                txt_welcome.Text = msg;
            });
        }
        /// <summary>
        /// Returns the decoded bitmap, or null when DecodeStream cannot decode the data; the using
        /// block closes the file after decoding.
        /// </summary>
        public static Bitmap GetLoacalBitmap(String filename)
        {
            try
            {
                using (FileStream fis = new FileStream(filename, FileMode.Open))
                {
                    return BitmapFactory.DecodeStream(fis);  ///把流转化为Bitmap图片        
                }
            }
            catch (Java.IO.FileNotFoundException e)
            {
                e.PrintStackTrace();
                return null;
            }
        }
        /// <summary>
        /// 获取注册信息
        /// </summary>
        /// <param name="o"></param>
        public void GetRegistration(object o)
        {
            // Runs on its own thread with the device ID as its argument and records it as
            // GyERP.DriverNo. Without internet access it shows a message and returns with status
            // still -99, so HandleStatus keeps waiting.
            var deviceId = o as string;
            GyERP.DriverNo = deviceId;
            DateTime dt = DateTime.Now;
            //获取注册信息
            string Err = string.Empty;
            ShowStatus("正在连接服务器...");
            if (!Tools.IsInternet())
            {
                ShowStatus("设备无法连接互联网\n请检查网络设置后重新启动.");
                return;
            }
            // Goes through the server list in order, calling of_initYW(0) the same way for each
            // entry. The first "OK" records that entry's name and port in ErpEntity; if none
            // succeeds, Err keeps the last failure and status becomes -8.
            foreach (var key in ErpEntity.ErpServerList.Keys)
            {
                string str = ERPcommClient.of_initYW(0);
                if (str != "OK")
                {
                    Err = $"初始化失败:{str}";
                    continue;
                }
                else
                {
                    Err = "OK";
                    ErpEntity.ServerName = key;
                    ErpEntity.ServerPort = ErpEntity.ErpServerList[key];
                    break;
                }
            }
            if (Err == "OK")
            {
                ShowStatus("已连接服务器");
            }
            else
            {
                ShowStatus(Err);
                status = -8;
                return;
            }
            //返回注册信息
            ShowStatus("正在检查注册信息");
            ERPcommClient.of_initYW(0);
            DataTable dsRegister = new DataTable();
            // Sends a one-column table holding baseclass.IM.Im2018.DriverNO; on success the reply
            // table lists the device's registered companies.
            dsRegister = baseclass.gydatatable.of_AddColumn(dsRegister, "driverno", baseclass.IM.Im2018.DriverNO);
            var issend = ERPcommClient.Client_YW.SendText("1B-companylist", dsRegister, null, "", 0);
            DataTable dtRegister;
            var GetResult = ERPcommClient.Client_YW.GetSelectDataTableReturn(issend, out dtRegister, true);
            // A non-OK reply containing 注册 counts as unregistered and sets -1, which HandleStatus
            // turns into RegisterActivity; any other non-OK reply sets -9.
            if (GetResult != "OK")
            {
                if (GetResult.IndexOf("注册") != -1)
                {
                    ShowStatus("检查完毕:未注册");
                    status = -1;
                    return;
                }
                else
                {
                    ShowStatus($"检查完毕:{GetResult}");
                    status = -9;//未知错误
                    return;
                }
            }
            else
            {
                ShowStatus($"检查完毕:当前设备已注册,注册数量{dtRegister.Rows.Count}");
                System.Threading.Thread.Sleep(500);
                // Clears the comnamelist group, then rewrites it with one entry per company keyed
                // by row index; for example, two companies give keys "0" and "1".
                baseclass.MysysSet.of_DelMySysSet("comnamelist");
                var companyRows = dtRegister.Rows;
                foreach (DataRow row in companyRows)
                {
                    ShowStatus($"同步注册信息...");
                    string comName = row["comName"]?.ToString();
                    string myGroup = "comnamelist";
                    var index = companyRows.IndexOf(row);
                    baseclass.MysysSet.of_SetMySysSet(myGroup, index.ToString(), comName, "");    //保存注册的comname
                    // Groups for a company are downloaded only when mygroup has no rows for that
                    // comname; existing local rows are left as they are.
                    var mycountGroup = baseclass.BaseSql.ExecuteScalarNum("select count(*) from mygroup where comname=@comname",new string[] {"@comname="+ comName});
                    if (mycountGroup < 1)
                    {
                        SqlTables.CreateMyUser();
                        SqlTables.CreateMyGroup();
                        ShowStatus($"正在加载{comName}的用户组");
                        System.Threading.Thread.Sleep(500);
                        // The dsRegister table from the registration query is reused, and
                        // of_AddColumn is applied to it again with driverno and comname before
                        // each download.
                        dsRegister = baseclass.gydatatable.of_AddColumn(dsRegister, "driverno", baseclass.IM.Im2018.DriverNO);
                        dsRegister = baseclass.gydatatable.of_AddColumn(dsRegister, "comname", comName);
                        issend = ERPcommClient.Client_YW.SendText("1B-mygroup", dsRegister, null, "", 0);
                        // dtRegister is overwritten with the download result. The outer loop
                        // iterates companyRows, taken before this reassignment, so the company
                        // iteration is unaffected.
                        GetResult = ERPcommClient.Client_YW.GetSelectDataTableReturn(issend, out dtRegister, true);
                        if (GetResult != "OK")
                        {
                            // A failed download stops the whole sync with status -8; companies
                            // already processed stay in the local tables.
                            ShowStatus($"{comName}用户组获取失败,{ErpEntity.ServerName},{ErpEntity.ServerPort}");
                            status = -8;
                            return;
                        }
                        foreach (DataRow subrow in dtRegister.Rows)
                        {
                            // Inserts one mygroup row per returned group, tagged with the company
                            // name.
                            Sqlite_create_sql sqlExecStu = new Sqlite_create_sql(CommandType.Text, baseclass.BaseSql.baseDBConnect, "mygroup");
                            sqlExecStu.of_AddCol("comname", comName);
                            sqlExecStu.of_AddCol("gid", subrow["gid"]);
                            sqlExecStu.of_AddCol("groupname", subrow["groupname"]);
                            sqlExecStu.of_execute();
                        }
                    }
                    // The user check runs for every company, even when its groups already existed
                    // locally.
                    var mycountUser = baseclass.BaseSql.ExecuteScalarNum("select count(*) from myuser where comname=@comname",new string[] { "@comname="+ comName });
                    if (mycountUser < 1)
                    {
                        ShowStatus($"正在加载{comName}的用户信息");
                        System.Threading.Thread.Sleep(500);
                        dsRegister = baseclass.gydatatable.of_AddColumn(dsRegister, "driverno", baseclass.IM.Im2018.DriverNO);
                        dsRegister = baseclass.gydatatable.of_AddColumn(dsRegister, "comname", comName);
                        issend = ERPcommClient.Client_YW.SendText("1B-myuser", dsRegister, null, "", 0);
                        GetResult = ERPcommClient.Client_YW.GetSelectDataTableReturn(issend, out dtRegister, true);
                        if (GetResult != "OK")
                        {
                            ShowStatus($"{comName}用户信息获取失败,{ErpEntity.ServerName},{ErpEntity.ServerPort} {GetResult}");
                            status = -8;
                            return;
                        }
                        foreach (DataRow subrow in dtRegister.Rows)
                        {
                            Sqlite_create_sql sqlExecStu = new Sqlite_create_sql(CommandType.Text, baseclass.BaseSql.baseDBConnect, "myuser");
                            sqlExecStu.of_AddCol("comname", comName);
                            sqlExecStu.of_AddCol("uid", subrow["uid"]);
                            sqlExecStu.of_AddCol("gid", subrow["gid"]);
                            sqlExecStu.of_AddCol("username", subrow["username"]);
                            sqlExecStu.of_execute();
                        }
                    }
                }
                // After all companies, the welcome text stays for 300 ms beyond ShowStatus's 200
                // ms before status 0 releases HandleStatus.
                ShowStatus(WelcomeStr);
                System.Threading.Thread.Sleep(300);
                status = 0;
                return;
            }
        }
        /// <summary>
        /// 根据状态判断是否跳转到登录或注册页面
        /// </summary>
        /// <param name="o"></param>
        public void HandleStatus(object o)
        {
            // Polls every 100 ms while status is -99. A value of -1 opens RegisterActivity, 0
            // breaks out to open LoginActivity, and any other value returns, leaving the splash
            // screen showing the last status message.
            while (true)
            {
                if (status == -99)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                else if (status == -1)//跳转到注册页面
                {
                    StartActivity(new Intent(this, typeof(RegisterActivity)));
                    // Called right after StartActivity, so the left-right slide animation applies
                    // to this switch.
                    OverridePendingTransition(Resource.Animation.in_leftright, Resource.Animation.out_leftright);
                    Finish();
                    return;
                }
                else if (status == 0)//跳转到登录页面
                {
                    break;
                }
                else
                {
                    return;
                }
            }
            StartActivity(new Intent(this, typeof(LoginActivity)));
            OverridePendingTransition(Resource.Animation.in_leftright, Resource.Animation.out_leftright);
            Finish();
        }
    }

}
