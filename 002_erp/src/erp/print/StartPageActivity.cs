/*
 * Shows the launch splash screen and decides whether the device goes on to registration or login.
 * OnCreate fills in the version and welcome text, prepares the local settings table, and shows a
 * stored splash image or message. It blocks startup behind a privacy panel until the user accepts
 * it. After acceptance it starts two worker threads. GetRegistration finds a reachable ERP server,
 * checks the device's registration and copies each company's groups and users into local tables,
 * reporting progress through ShowStatus and ending by setting the shared status field.
 * HandleStatus polls that field and opens the next activity.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using erp.webapp;
using System.Threading;
using Android.Graphics;
using System.IO;
using Android.Content;
using erp;
using baseclass;
using erp.itf;
using Newtonsoft.Json.Linq;
using System.Data;
using baseclass.garmelin;
using Com.Tencent.Android.Tpush;
using Android.Util;
using Android.Net;
using static System.Net.Mime.MediaTypeNames;
using System.Net.NetworkInformation;
using Xamarin.Essentials;
using Android.Webkit;

namespace erp.print
{
    /// <summary>
    /// MainLauncher makes this the launcher entry and NoHistory keeps it out of the back stack. The
    /// listed configuration changes, such as rotation and keyboard, are handled without recreating
    /// the activity, so OnCreate and its threads do not run again.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Splash",
        Icon = "@mipmap/icon9", ConfigurationChanges = Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class StartPageActivity : BaseActivity
    {
        TextView txt_Version;
        TextView txt_countdown;
        TextView txt_welcome;
        ImageView img_background;
        String defaultcomname = "";
        string WelcomeStr = "欢迎使用移动版ERP系统";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.start_page);
            Android.Content.PM.PackageInfo pinfo = this.PackageManager.GetPackageInfo(PackageName, 0);
            string versName = pinfo.VersionName;
            string str_app_name,str_copyright, str_copyright1;
            str_app_name = this.Resources.GetText(Resource.String.app_name);
            str_copyright = this.Resources.GetText(Resource.String.copyright);
            str_copyright1 = this.Resources.GetText(Resource.String.copyright1);
            // The welcome text built from the app name replaces the field's initial value.
            // GetRegistration shows it again once loading ends.
            WelcomeStr = "欢迎使用 " + str_app_name;
            txt_Version = this.FindViewById<TextView>(Resource.Id.tvVersion);
            txt_countdown = this.FindViewById<TextView>(Resource.Id.txt_countdown);
            txt_welcome = this.FindViewById<TextView>(Resource.Id.txt_welcome);
            img_background = this.FindViewById<ImageView>(Resource.Id.img_background);
            txt_welcome.Text = WelcomeStr;  

            //获取view
            WebView webView = this.FindViewById<WebView>(Resource.Id.webView);
            Button btn_yousee = this.FindViewById<Button>(Resource.Id.btn_yousee);
            Button btn_not_yousee = this.FindViewById<Button>(Resource.Id.btn_not_yousee);
            RelativeLayout privacy_hint_main = this.FindViewById<RelativeLayout>(Resource.Id.privacy_hint_main);

            // The countdown view is hidden on this path.
            UIVisibility(txt_countdown, ViewStates.Gone);

            // A missing extra is stored as an empty string rather than null.
            defaultcomname = this.Intent.GetStringExtra("defaultcomname") == null ? "" : this.Intent.GetStringExtra("defaultcomname"); 
            
            // The settings connection has to be set before any MysysSet call below.
            baseclass.MysysSet.dbConn = baseclass.BaseSql.baseDBConnect;

            string ls_imei = Tools.GetMEID(this);
            // The table is created before the first of_SetMySysSet write, which stores the device
            // ID under group "app", key "id". The push callback later reads that key back.
            baseclass.MysysSet.CreateSysParamTable();
            baseclass.MysysSet.of_SetMySysSet("app", "id", ls_imei, "");

            // The splash file name comes from the "ad" settings and falls back to a bundled
            // default name. The folder is created if it does not exist yet.
            string imgPath = Tools.appFolder + "splashscreen/";
            string imgFilename = baseclass.MysysSet.of_GetMySysSet("ad", "filename", "");
            if (string.IsNullOrEmpty(imgFilename))
            {
                imgFilename = "splash_screen.png";
            }
            if (!Directory.Exists(imgPath))
            {
                Directory.CreateDirectory(imgPath);
            }
            // When the image file exists it replaces the welcome text. Otherwise any stored ad
            // message, if not empty, is shown in its place.
            if (File.Exists(imgPath + "/" + imgFilename))
            {
                baseclass.MysysSet.of_SetMySysSet("ad", "ver", "20080808", "");
                Bitmap bitmap = StartPageActivity.GetLoacalBitmap(imgPath + "/" + imgFilename);
                img_background.SetImageBitmap(bitmap);
                txt_welcome.Text = "";
            }
            else {
                string adMgs = baseclass.MysysSet.of_GetMySysSet("ad", "msg", "");
                if (!string.IsNullOrEmpty(adMgs))
                {
                    txt_welcome.Text = adMgs;
                }
            }
            // The ad image download runs on its own thread, so the splash screen does not wait for
            // it.
            new Thread(new ThreadStart(Tools.Of_DownLoadAdImg)).Start();

            txt_Version.Text = str_copyright + "\n" + str_copyright1 + "\nVersion: "  + versName + " 设备ID:"+ ls_imei;

            // Any value other than "Y", including the empty default on first launch, shows the
            // privacy panel and holds startup until the user answers.
            string privacy = baseclass.MysysSet.of_GetMySysSet("app", "privacy", "");
            if (privacy != "Y")
            {
                privacy_hint_main.Visibility = ViewStates.Visible;
                webView.LoadUrl("http://www.app.example/privacy.html");
                // Accepting stores "Y" so the panel is skipped on later launches, then starts the
                // same two threads as the normal path below.
                btn_yousee.Click += delegate
                {
                    baseclass.MysysSet.of_SetMySysSet("app", "privacy", "Y", "");
                    privacy_hint_main.Visibility = ViewStates.Gone;
                    new Thread(new ParameterizedThreadStart(this.GetRegistration)).Start(ls_imei);
                    new Thread(new ParameterizedThreadStart(this.HandleStatus)).Start();
                };
                btn_not_yousee.Click += delegate
                {
                    // Declining exits the app without contacting the server.
                    Tools.EXIT(this);
                };
                // Returning here means push registration is not set up during a launch that shows
                // the privacy panel.
                return;
            }

            // GetRegistration produces the status value and HandleStatus consumes it. They run in
            // parallel, and HandleStatus waits while status is still -99.
            new Thread(new ParameterizedThreadStart(this.GetRegistration)).Start(ls_imei);
            new Thread(new ParameterizedThreadStart(this.HandleStatus)).Start();

            var deeplinkUri = Intent.Data;

            // Configures the push SDK with debug logging, access credentials and vendor push
            // channels, then registers asynchronously. The result arrives in TPNSRegisterCallback.
            XGPushConfig.EnableDebug(this.ApplicationContext, true);
            XGPushConfig.SetAccessId(this, 0L);
            XGPushConfig.SetAccessKey(this, "YOUR_TPNS_ACCESS_KEY");

            XGPushConfig.EnableOtherPush(this, true);

            XGPushConfig.SetMiPushAppId(this, "YOUR_MIPUSH_APP_ID");
            XGPushConfig.SetMiPushAppKey(this, "YOUR_MIPUSH_APP_KEY");

            XGPushManager.RegisterPush(this.ApplicationContext, new TPNSRegisterCallback(this));

            string token = XGPushConfig.GetToken(this.ApplicationContext);
        }
        /// <summary>
        /// Receives the push registration result and reports the token, with device details, to the
        /// push server over HTTP.
        /// </summary>
        public class TPNSRegisterCallback : Java.Lang.Object, Com.Tencent.Android.Tpush.IXGIOperateCallback
        {
            Context context;

            public TPNSRegisterCallback(Context context)
            {
                this.context = context;
            }

            public void OnSuccess(Java.Lang.Object p0, int p1)
            {
                // An empty or null token ends the callback before anything is stored or sent.
                string token = p0?.ToString() ?? "";
                if (string.IsNullOrEmpty(token)) { return; }
                string TPNSsys = baseclass.MysysSet.of_GetMySysSet("app", "id", "");
                // The signature is the MD5 of the device ID stored in OnCreate, followed by the
                // token and a fixed suffix string.
                string sign = baseclass.DES.of_Md5(TPNSsys + token + ".YOUR_SIGN_SALT");
                string appName = "com.erp.webapp";
                // The token is saved locally under "TPNS"/"token" before the report is sent.
                baseclass.MysysSet.of_SetMySysSet("TPNS", "token", token, "");

                var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                string versName = info.VersionName;
                int versCode = info.VersionCode;

                string brand = Android.OS.Build.Brand;
                string model = Android.OS.Build.Model;
                string release = Android.OS.Build.VERSION.Release;
                string cpu = Android.OS.Build.CpuAbi;
                string sdk = Android.OS.Build.VERSION.Sdk;
                string id = Android.OS.Build.Id;
                string language = Java.Util.Locale.Default.Language;
                ConnectivityManager manager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
                string network = manager.ActiveNetworkInfo.TypeName;
                // Device details are packed into one comma-separated string of key:value pairs,
                // for example "brand:x,model:y,...". It is passed as a single query parameter.
                string deviceinfo = "brand:" + brand + ",model:" + model + ",release:" + release + ",cpu:" + cpu + ",sdk:" + sdk + ",id:" + id + ",language:" + language + ",network:" + network;

                Tools.HttpGet($"http://push.example/push/tpns?action=register&token={p0}&sign={sign}&appid={TPNSsys}&appname={appName}&vername={versName}&vercode={versCode}&deviceinfo={ deviceinfo}");
            }

            public void OnFail(Java.Lang.Object p0, int p1, string p2)
            {

            }
        }
        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause() { 
            base.OnPause();
        }

        /// <summary>
        /// Shared between threads. -99 means still working, -1 means not registered, -8 means a
        /// connection or download failure, -9 means another registration-check failure, and 0 means
        /// all data is ready.
        /// </summary>
        private int status = -99;

        /// <summary>
        /// Finds the welcome view on a new thread and posts the text change to the UI thread,
        /// because Android views may only be changed there. Callers on worker threads can call it
        /// directly.
        /// </summary>
        private void ShowStatus(string msg)
        {
            new Thread(new ThreadStart(() =>
            {
                TextView txt_welcome = this.FindViewById<TextView>(Resource.Id.txt_welcome);
                RunOnUiThread(() =>
                {
                    txt_welcome.Text = msg;
                });
            })).Start();
        }

        /// <summary>
        /// Opens the file and decodes it into a bitmap. If Java reports the file as not found, it
        /// prints the stack trace and returns null. Other exceptions reach the caller.
        /// </summary>
        public static Bitmap GetLoacalBitmap(string filename)
        {
            try
            {
                using (FileStream fis = new FileStream(filename, FileMode.Open))
                {
                    return BitmapFactory.DecodeStream(fis);
                }
            }
            catch (Java.IO.FileNotFoundException e)
            {
                e.PrintStackTrace();
                return null;
            }
        }
        public void GetRegistration(Object o)
        {

            // The argument is expected to be the device ID string passed to Thread.Start.
            string ls_imei = o as String;

            baseclass.GyERP.DriverNo = ls_imei;

            DateTime t1 = System.DateTime.Now;

            string retText = string.Empty;
            ShowStatus("正在连接服务器...");
            // Without internet access it shows a message and returns with status left at -99.
            // HandleStatus then keeps waiting.
            if (!Tools.IsInternet())
            {
                ShowStatus("设备无法连接互联网\n请检查网络设置后重新启动.");
                return;
            }
            // Tries the server list in key order. The first of_initYW call that returns "OK"
            // records that key and its port in ErpEntity and stops the loop. A failure sets status
            // -8 and moves on to the next key.
            foreach (string servername in erp.ErpEntity.ErpServerList.Keys)
            {
                ShowStatus("正在连接" + servername);
                string retok = baseclass.ERPcommClient.of_initYW(0);
                if (retok != "OK")
                {
                    retText = string.Format("初始化失败:{0}", retok);
                    status = -8;
                    continue;
                }
                else
                {
                    retText = "OK";
                    erp.ErpEntity.ServerName = servername;
                    erp.ErpEntity.ServerPort = erp.ErpEntity.ErpServerList[servername];
                    break;
                }
            }
            // If no attempt succeeded, retText holds the last failure text, or stays empty for an
            // empty list. That text is shown and status stays -8.
            if (retText == "OK")
            {
                ShowStatus(string.Format("已连接服务器 {0}:{1}", erp.ErpEntity.ServerName, erp.ErpEntity.ServerPort));
            }
            else
            {
                ShowStatus(retText);
                status = -8;
                return;
            }


            ShowStatus("检查注册信息");
            string retxml = "";
            DataTable dt = new DataTable();
            DataTable param = new DataTable();

            baseclass.ERPcommClient.of_initYW(0);
            param = baseclass.gydatatable.of_AddColumn(param, "driverno", baseclass.IM.Im2018.DriverNO);
            retxml = baseclass.ERPcommClient.Client_YW.SendText("1B-companylist", param, null, "", 0);
            string retok2 = baseclass.ERPcommClient.Client_YW.GetSelectDataTableReturn(retxml, out dt, true);
            // A failure reply containing the registration keyword sets status -1, which sends the
            // user to registration. Any other failure sets -9 and shows the server address used.
            if (retok2 != "OK")
            {
                if (retok2.IndexOf("注册") != -1)
                {
                    ShowStatus("检查完毕:未注册");
                    status = -1;
                    return;
                }
                ShowStatus(string.Format("检查完毕:{0} IP:{1} Port:{2}", retok2, baseclass.ERPcommClient.YwIP, baseclass.ERPcommClient.YwPort));
                status = -9;
                return;
            }
            ShowStatus(string.Format("检查完毕:当前设备已注册,注册数量{0}", dt.Rows.Count));
            // The local tables are created before the group and user rows are inserted below.
            SqlCreateAllTable.CreateAll();
            Thread.Sleep(50);

            // The stored company list is cleared and rebuilt from this reply, so it matches the
            // latest server list.
            baseclass.MysysSet.of_DelMySysSet("comnamelist");
            // The foreach reads dt.Rows once, before the loop starts. Reassigning dt through the
            // out parameters further down does not change which company rows are visited.
            foreach (DataRow row in dt.Rows)
            {
                ShowStatus("同步注册信息...");
                string comname = row["comName"]?.ToString();
                baseclass.MysysSet.of_SetMySysSet("comnamelist", comname, comname, "");
                // Groups are downloaded only for a company with no local mygroup rows. For
                // companies A and B where A already has groups, only B's groups are requested, and
                // A's existing rows are kept as they are.
                int a = baseclass.BaseSql.ExecuteScalarNum("select count(*) from mygroup where comname=@comname", new string[] { "@comname=" + comname });
                if (a < 1)
                {
                    ShowStatus(string.Format("正在加载{0}的用户组", comname));
                    Thread.Sleep(50);
                    param = baseclass.gydatatable.of_AddColumn(param, "driverno", baseclass.IM.Im2018.DriverNO);
                    param = baseclass.gydatatable.of_AddColumn(param, "comname", comname);

                    retxml = baseclass.ERPcommClient.Client_YW.SendText("1B-mygroup", param, null, "", 0);
                    string retok3 = baseclass.ERPcommClient.Client_YW.GetSelectDataTableReturn(retxml, out dt, true);
                    // Any download failure stops the whole sync with status -8, leaving companies
                    // later in the list unprocessed.
                    if (retok3 != "OK")
                    {
                        ShowStatus(string.Format("{0}用户组获取失败,{1},{2}", comname, erp.ErpEntity.ServerName, erp.ErpEntity.ServerPort));
                        status = -8;
                        return;
                    }
                    foreach (DataRow row1 in dt.Rows)
                    {
                        Sqlite_create_sql sql_obj = new Sqlite_create_sql(System.Data.CommandType.Text, BaseSql.baseDBConnect, "mygroup");
                        sql_obj.of_AddCol("comname", comname);
                        sql_obj.of_AddCol("gid", row1["gid"]);
                        sql_obj.of_AddCol("groupname", row1["groupname"]);
                        sql_obj.of_execute();
                    }
                }
                // Users follow the same rule as groups: they are fetched and inserted only when no
                // myuser row exists for the company.
                int a2 = baseclass.BaseSql.ExecuteScalarNum("select count(*) from myuser where comname=@comname", new string[] { "@comname=" + comname });
                if (a2 < 1)
                {
                    ShowStatus(string.Format("正在加载{0}的用户信息", comname));
                    Thread.Sleep(50);
                    param = baseclass.gydatatable.of_AddColumn(param, "driverno", baseclass.IM.Im2018.DriverNO);
                    param = baseclass.gydatatable.of_AddColumn(param, "comname", comname);

                    retxml = baseclass.ERPcommClient.Client_YW.SendText("1B-myuser", param, null, "", 0);
                    string retok4 = baseclass.ERPcommClient.Client_YW.GetSelectDataTableReturn(retxml, out dt, true);
                    if (retok4 != "OK")
                    {
                        ShowStatus(string.Format("{0}用户信息获取失败,{1},{2} {3}", comname, erp.ErpEntity.ServerName, erp.ErpEntity.ServerPort, retok4));
                        status = -8;
                        return;
                    }
                    foreach (DataRow row1 in dt.Rows)
                    {
                        Sqlite_create_sql sql_obj = new Sqlite_create_sql(System.Data.CommandType.Text, BaseSql.baseDBConnect, "myuser");
                        sql_obj.of_AddCol("comname", comname);
                        sql_obj.of_AddCol("uid", row1["uid"]);
                        sql_obj.of_AddCol("gid", row1["gid"]);
                        sql_obj.of_AddCol("username", row1["username"]);
                        sql_obj.of_execute();
                    }
                }
            }
            
            ShowStatus(WelcomeStr);
            Thread.Sleep(50);
            // Status 0 is set last, after every company has been processed. HandleStatus then
            // moves on to the login screen.
            status = 0;
        }
        /// <summary>
        /// Polls status every 50 ms. -1 opens RegisterActivity and returns, and 0 leaves the loop
        /// and opens LoginActivity. Any other value, such as -8 or -9, keeps the loop polling, so
        /// the splash screen stays up with the last message shown.
        /// </summary>
        public void HandleStatus(object o)
        {
            while (true)
            {
                if (status == -99) Thread.Sleep(50);
                else if (status == -1)
                {
                    StartActivity(new Intent(this, typeof(RegisterActivity)));
                    OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
                    // Finish closes the splash screen after the slide transition is set, so back
                    // navigation does not return to it.
                    Finish();
                    return;
                }
                else if (status == 0) break;
                else Thread.Sleep(50);
            }

            StartActivity(new Intent(this, typeof(LoginActivity)));
            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            Finish();
        }

    }
}
