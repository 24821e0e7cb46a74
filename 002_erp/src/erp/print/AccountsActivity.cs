/*
 * Login step that lets the user choose a server and an account set from JSON lists passed in the
 * Intent extras "Server" and "Account", then logs into the chosen set. OnCreate fills two spinners
 * with the labels "name dbname" and "pcname ip", preselecting the entries that match the database
 * name and server:port saved by the last successful login. Btn_login_Click splits those labels
 * back into account, database name, IP and port. It then logs in on a worker thread, saves the
 * choices, the login time and the app URL and target settings, and opens MainActivity, forwarding
 * "UpFiles". Back and "返回登陆" return to LoginActivity.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.App;

namespace erp.print
{
    [Activity(Label = "选择登陆套帐")]
    public class AccountsActivity : BaseActivity
    {
        /// <summary>
        /// Kept as a field because the worker thread and LoginResult use it to show and hide
        /// progress messages.
        /// </summary>
        private TitleBar menu;
        private Spinner sp_Server;
        private Spinner sp_Account;
        /// <summary>
        /// Received from the starting Intent and passed unchanged to MainActivity after login.
        /// </summary>
        private string UpFiles;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            //设置当前窗口布局
            SetContentView(Resource.Layout.Accounts);

            sp_Server = (Spinner)FindViewById(Resource.Id.sp_Server);
            sp_Account = (Spinner)FindViewById(Resource.Id.sp_Acount);
            TextView lbl_mess = (TextView)FindViewById(Resource.Id.lbl_hint);
            Button btn_Yes = (Button)FindViewById(Resource.Id.button1);
            TextView lbl_browse = this.FindViewById<TextView>(Resource.Id.lbl_browse);
            string str0 = this.Resources.GetText(Resource.String.ApplicationTitle);
            string str1 = this.Resources.GetText(Resource.String.product_name);
            string str2 = this.Resources.GetText(Resource.String.company);
            PackageInfo pi = PackageManager.GetPackageInfo(PackageName, 0);
            string version = pi.VersionName;
            lbl_browse.Text = $"{str0}\n{str1}\n{str2}\nVersion{version} 设备ID:{Tools.DeviceID}";

            lbl_mess.Text = "请选择服务器、套帐";

            menu = new TitleBar(this, "选择套帐", new string[] { "返回登陆", "退出" });
            // "返回登陆" saves a logindate 30 days before now, for example 2 March when it is 1 April,
            // then returns to LoginActivity.
            menu.Menu1_Click += (object o, EventArgs e) =>
            {
                string gs_appPath = "default";
                string gs_appItemName = "logindate";
                DateTime lo_login = DateTime.Now;
                lo_login = lo_login.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(gs_appPath, gs_appItemName, lo_login.ToString("yyyy-MM-dd HH:mm:ss"), "");
                this.StartActivity(new Intent(this, typeof(LoginActivity)));
                this.Finish();
            };
            menu.Menu2_Click += (object o, EventArgs e) =>
            {
                Tools.EXIT(this);
            };
            menu.Back_Click += (object o, EventArgs e) =>
            {
                Tools.EXIT(this);
            };


            // These JSON strings are converted to tables below; the account rows need name and
            // dbname columns, and the server rows need pcname and ip columns.
            string servers = Intent.GetStringExtra("Server");
            string accnos = Intent.GetStringExtra("Account");
            UpFiles = Intent.GetStringExtra("UpFiles");

            DataTable dt_server = baseclass.Json.JsonToDataTable(servers, "json");
            DataTable dt_account = baseclass.Json.JsonToDataTable(accnos, "json");

            //选择上一次的账套
            int li_account = -1;
            // The values saved by the last successful login (see the of_SetMySysSet calls after
            // Login_ERP) are used to preselect spinner entries.
            string acount = baseclass.MysysSet.of_GetMySysSet("default", "DbAccount", "");
            string dbname = baseclass.MysysSet.of_GetMySysSet("default", "DbName", "");
            List<string> p = new List<string>();
            p.Add("请选择套帐");
            // Matches by dbname; if several rows share it, the last match wins.
            foreach (DataRow dr in dt_account.Rows)
            {
                p.Add(dr["name"].ToString().Trim() + " " + dr["dbname"].ToString().Trim());
                if (dbname == dr["dbname"].ToString().Trim())
                {
                    li_account = dt_account.Rows.IndexOf(dr);
                }

            }

            int li_server = -1;
            string server = baseclass.MysysSet.of_GetMySysSet("default", "ServerIP", "");
            string serverPort = baseclass.MysysSet.of_GetMySysSet("default", "ServerPort", "");
            List<string> p1 = new List<string>();
            p1.Add("请选择服务器");
            foreach (DataRow dr in dt_server.Rows)
            {
                p1.Add(dr["pcname"].ToString().Trim() + " " + dr["ip"].ToString().Trim());
                // The saved IP and port are joined as "ip:port" and compared with the ip column,
                // so only rows whose ip value includes the port in that form can match.
                if (server + ":" + serverPort == dr["ip"].ToString().Trim())
                {
                    li_server = dt_server.Rows.IndexOf(dr);
                }

            }

            this.sp_Account.Adapter = new SpinnerAdapter(this, p.ToArray());
            if (li_account != -1)
            {
                // Adds 1 to skip the placeholder at index 0; matched row 1 becomes spinner item 2.
                this.sp_Account.SetSelection(li_account + 1);
            }

            this.sp_Server.Adapter = new SpinnerAdapter(this, p1.ToArray());
            if (li_server != -1)
            {
                this.sp_Server.SetSelection(li_server + 1);
            }

            // A count of 2 means the placeholder plus one real entry, so that entry is selected
            // even when nothing saved matched.
            if (p.Count == 2)
            {
                this.sp_Account.SetSelection(1);
            }
            if (p1.Count == 2)
            {
                this.sp_Server.SetSelection(1);
            }

            btn_Yes.Click += Btn_login_Click;
        }

        private void Btn_login_Click(object sender, EventArgs e)
        {
            string ls_Account = this.sp_Account.SelectedItem?.ToString();
            string ls_Server = this.sp_Server.SelectedItem?.ToString();
            // The placeholder labels contain "请选择"; any label containing it counts as no choice.
            if (ls_Server.IndexOf("请选择") != -1)
            {
                ShowAlter(this, "请选择服务器", "提示：");
                return;
            }

            if (ls_Account.IndexOf("请选择") != -1)
            {
                ShowAlter(this, "请选择登陆的套帐", "提示：");
                return;
            }

            // The login and server queries run off the UI thread; the screen change at the end
            // goes back through RunOnUiThread.
            Thread thread = new Thread(new ThreadStart(delegate ()
            {
                menu.HideMessage();

                // Splits at the last space: "Main Ledger erp01" gives Account "Main Ledger" and
                // Erpdbname "erp01". Account names may contain spaces, but dbname may not.
                string Account = ls_Account.Substring(0, ls_Account.LastIndexOf(' '));
                string Erpdbname = ls_Account.Substring(ls_Account.LastIndexOf(' ') + 1);
                string Erpserverip = ls_Server.Split(' ')[1];
                string Port;
                int lo_port = Erpserverip.IndexOf(":");
                Port = baseclass.GYstring.of_MidStr(Erpserverip, lo_port + 1);
                Erpserverip = baseclass.GYstring.of_LeftStr(Erpserverip, lo_port);
                baseclass.gnv_app.ERPserverIpPort = Erpserverip;
                baseclass.gnv_app.DbAccount = Account;
                baseclass.gnv_app.DbName = Erpdbname;

                menu.ShowMessage(string.Format("正在登陆套帐{0},请稍后...", Account));
                // Progress steps reported during login are forwarded to LoginResult, which shows
                // them in the title bar.
                baseclass.ERPcommClient.DispStepHandle += new baseclass.ERPcommClient.DelegateDispStep(LoginResult);
                string ls_errMsg;
                // On failure the error is shown and the thread ends; none of the choices below are
                // saved.
                if (!baseclass.ERPcommClient.Login_ERP(Erpserverip, Port, Account, out ls_errMsg, out baseclass.gnv_app.MyUser))
                {
                    menu.HideMessage();
                    ShowAlter(this, string.Format("登陆套帐失败:{0}", ls_errMsg), "提示：");
                    return;
                }
                AppMenu.GetMenu(Tools.IsApkInDebug(this));
                BillUpdate.SyncGoodsNo(100);

                ErpEntity.ErpName = Erpdbname;
                // Makes sure the settings table exists before the values are written.
                baseclass.MysysSet.CreateSysParamTable(baseclass.SqliteHelper.dbConnection);
                string gs_appPath = "default";
                string gs_appItemName = "logindate";
                // These saved values are what OnCreate reads next time to preselect the spinners.
                baseclass.MysysSet.of_SetMySysSet(gs_appPath, gs_appItemName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "");
                baseclass.MysysSet.of_SetMySysSet("default", "ServerIP", Erpserverip, "");
                baseclass.MysysSet.of_SetMySysSet("default", "ServerPort", Port, "");
                baseclass.MysysSet.of_SetMySysSet("default", "DbAccount", Account, "");
                baseclass.MysysSet.of_SetMySysSet("default", "DbName", Erpdbname, "");
                string gid = baseclass.BaseSql.ExecuteScalar("select gid from myuser where comname=@comname and username=@username",
                    new string[] { "@comname=" + ErpEntity.ComName, "@username=" + ErpEntity.UserName });
                // Doubles single quotes so gid can sit inside the SQL string literals below. If
                // gid is null, the item names become just "gid.".
                string gidKey = gid?.Replace("'", "''");
                string gs_weburl = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='app.url' and itemname='gid." + gidKey + "'");
                string gs_website = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='app.url' and itemname='url'");
                // A URL set for this user's gid overrides the general "url" entry. If neither
                // exists, login stops with an alert.
                if (!string.IsNullOrEmpty(gs_weburl)) { gs_website = gs_weburl; }
                if (string.IsNullOrEmpty(gs_website))
                {
                    menu.HideMessage();
                    ShowAlter(this, string.Format("未配置登陆信息:{0}", "请联系管理员"), "提示：");
                    return;
                }
                string gs_webtarget = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='app.target' and itemname='gid." + gidKey + "'");
                string gs_target = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='app.target' and itemname='target'");
                // The target follows the same override rule, but an empty target does not stop the
                // login.
                if (!string.IsNullOrEmpty(gs_webtarget)) { gs_target = gs_webtarget; }
                baseclass.MysysSet.of_SetMySysSet("app", "app.url", gs_website, "");
                baseclass.MysysSet.of_SetMySysSet("app", "app.target", gs_target, "");
                // Starting the next activity and finishing this one must happen on the UI thread.
                this.RunOnUiThread(() =>
                {
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("UpFiles", this.UpFiles);
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(MainActivity));
                    this.StartActivity(intent);
                    this.OverridePendingTransition(Resource.Animation.zoomin, Resource.Animation.zoomout);
                    menu.HideMessage();
                    this.Finish();
                });

            }));
            thread.Start();

        }

        /// <summary>
        /// 登陆套帐返回
        /// </summary>
        /// <param name="as_Hint"></param>
        /// <returns></returns>
        public string LoginResult(string as_Hint)
        {
            // Called for each login progress step; only displays the hint, and the returned "OK"
            // is a fixed reply.
            menu.ShowMessage(string.Format("{0}", as_Hint));
            return "OK";
        }

        /// <summary>
        /// Back in OnKeyDown returns to LoginActivity instead of only closing this screen.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(LoginActivity)));
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Handles Back at key-down and returns true, so this dispatch does not go on to the base
        /// handling or OnKeyDown.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(LoginActivity)));
                this.Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }

    }
}
