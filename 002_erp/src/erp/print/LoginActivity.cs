/*
 * Runs the login screen of the Android app. OnCreate wires the views, applies saved server
 * overrides and calls AutoLogin. It then fills the company, group and user spinners from the local
 * mygroup and myuser tables, one level after another as selections change. AutoLogin and
 * Btn_login_Click run the same two-stage sequence on background threads: Login_YW returns update
 * files and an ERP address, then Login_ERP logs in to that address, and the tokens and defaults
 * are saved through MysysSet. A GetLoginUrl call then picks the entry URL, directly for one row or
 * through a chooser dialog that calls LoginChioe, and MainActivity receives the update-file list.
 * LoginResult shows ERPcommClient progress while attached, and ClearApp and the refresh button
 * wipe local data before restarting at StartPageActivity.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Content.Res;
using System.IO;
using Android.Database.Sqlite;
using System;
using baseclass;
using System.Data;
using Java.IO;
using Android.Content.PM;
using System.Threading;
using System.Collections.Generic;
using Android.Runtime;
using AndroidX.Core.Content;
using Android;
using Te.Ping;
using Tpns.Droid;


namespace erp.print
{
    /// <summary>
    /// Listing keyboard, screen-size and orientation changes in ConfigurationChanges keeps Android
    /// from recreating the activity on rotation, so spinner contents and the background login
    /// threads started in OnCreate stay tied to the same instance.
    /// </summary>
    [Activity(Label = "登陆页"
        , ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden |
                             Android.Content.PM.ConfigChanges.ScreenSize |
                             Android.Content.PM.ConfigChanges.Orientation)]
    
    public class LoginActivity : BaseActivity
    {
        /// <summary>
        /// Title bar with the five-item menu built in OnCreate; the background login threads also
        /// use it to show and hide the progress message, so it is created before AutoLogin is
        /// called.
        /// </summary>
        TitleBar menu;
        /// <summary>
        /// The company, group and user spinners form a cascade; their adapters normally start with
        /// a "请选择" placeholder at position 0, so a data row's index is its spinner position minus
        /// one, and Btn_login_Click rejects a company or user whose text starts with that prefix.
        /// </summary>
        private Spinner sp_comPany;
        private Spinner sp_Group;
        private Spinner sp_userName;
        private EditText et_passWord;
        /// <summary>
        /// After a successful manual login this decides whether the password is saved to the
        /// default settings; a saved password is also one of the two conditions AutoLogin needs on
        /// the next start.
        /// </summary>
        private CheckBox cb_RememberPassword;
        /// <summary>
        /// When checked at login time it sets Tools.IsDebug; its row rl_debug stays hidden until
        /// the version text is long-pressed.
        /// </summary>
        private CheckBox cb_debug;
        private RelativeLayout rl_debug;
        /// <summary>
        /// These rows wrap the company and group spinners and are hidden when their spinner holds
        /// exactly one real choice plus the placeholder.
        /// </summary>
        private RelativeLayout rl_Company;
        private RelativeLayout rl_Group;
        private TextView txt_title;
        private Button btn_login;
        private Button btn_register;
        private Button btn_refresh;
        /// <summary>
        /// Clear button for the password field, shown only briefly after typing.
        /// </summary>
        private ImageView iv_pwdClear;
        private TextView txt_Version;

        #region 初始化/加载窗体

        /// <summary>
        /// Builds the screen in a fixed order: view lookup, version banner, saved server overrides,
        /// title menu, AutoLogin, then the spinner cascade seeded from saved defaults, button and
        /// focus handlers, and finally the TV and single-choice adjustments.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // NoTitle has to be requested before SetContentView, or Android throws; the screen
            // draws its own TitleBar instead.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.loginpage);

            //comname
            this.sp_comPany = FindViewById<Spinner>(Resource.Id.sp_comPany);
            this.sp_Group = FindViewById<Spinner>(Resource.Id.sp_Group);
            this.sp_userName = FindViewById<Spinner>(Resource.Id.sp_userName);
            this.et_passWord = FindViewById<EditText>(Resource.Id.et_passWord);
            this.cb_RememberPassword = FindViewById<CheckBox>(Resource.Id.cb_RememberPassword);
            this.cb_debug = FindViewById<CheckBox>(Resource.Id.cb_debug);
            this.rl_debug = FindViewById<RelativeLayout>(Resource.Id.rl_debug);
            this.txt_title= FindViewById<TextView>(Resource.Id.txt_title);
            this.btn_login = FindViewById<Button>(Resource.Id.btn_login);
            this.btn_register = FindViewById<Button>(Resource.Id.btn_register);
            this.btn_refresh = FindViewById<Button>(Resource.Id.btn_refresh);
            this.iv_pwdClear = FindViewById<ImageView>(Resource.Id.iv_pwdClear);
            this.txt_Version = FindViewById<TextView>(Resource.Id.txt_Version);
            this.rl_Company = FindViewById<RelativeLayout>(Resource.Id.rl_Company);
            this.rl_Group = FindViewById<RelativeLayout>(Resource.Id.rl_Group);
            var sb_userClear = this.FindViewById<TextView>(Resource.Id.sb_userClear);
            var tv_quitus = this.FindViewById<TextView>(Resource.Id.tv_quitus);

            var msg1 = this.Resources.GetText(Resource.String.app_name);
            var msg2 = this.Resources.GetText(Resource.String.AppTitle);
            var msg3 = Resources.GetText(Resource.String.copyright);
            // Flag 0 asks only for the basic package data, which is enough for VersionName shown
            // in the banner.
            PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
            var version = info.VersionName;
            this.txt_Version.Text = string.Format("{0}\n{1}\n{2}\nVersion{3} 设备ID:{4}", msg1, msg2, msg3, version , Tools.DeviceID);
            //二级头
            txt_Version.LongClick += (o, e) => {

                rl_debug.Visibility = Android.Views.ViewStates.Visible;
            };
            // Opens the feedback page by writing its address and title under the same app.url and
            // app.name keys that the login flow fills before entering the main screen.
            sb_userClear.Click += (o, e) => {

                if (string.IsNullOrEmpty(ErpEntity.PassWord)) { ErpEntity.PassWord = "123"; }

                baseclass.MysysSet.of_SetMySysSet("app", "app.url", "http://feedback.example/apperp/feedback.htm", "");
                baseclass.MysysSet.of_SetMySysSet("app", "app.name", "意见反馈", "");
                this.StartActivity(new Intent(this, typeof(WebActivity)));
            };
            tv_quitus.Click += (o, e) => {
               
                // Only shows instructions for account cancellation; nothing is changed.
                ShowAlter(this, "登录进系统后，单击屏幕右侧的黄色圆形菜单，在弹出的菜单里点 注销账号 项目" , "注销方法:");
            };
            // Saved settings override the client defaults before any login: serverno picks the
            // server number passed to of_initYW, while YWIP and YWPort replace the YW address and
            // port.
            string ping_ip = baseclass.MysysSet.of_GetMySysSet("default", "serverno", "");//ping ip  
            string yw_ips = baseclass.MysysSet.of_GetMySysSet("default", "YWIP", "");//yw_ip
            string yw_port = baseclass.MysysSet.of_GetMySysSet("default", "YWPort", "");//yw_port
            if (!string.IsNullOrEmpty(ping_ip))
            {
                // The stored server number is converted with GyConvert.of_ToInt32, and the toast
                // tells the user which default server is in use.
                baseclass.ERPcommClient.of_initYW(baseclass.GyConvert.of_ToInt32(ping_ip));
                UIToast("默认服务器:" + ping_ip);
            }
            if (!string.IsNullOrEmpty(yw_ips))
            {
                baseclass.ERPcommClient.YwIP = yw_ips;
            }
            if (!string.IsNullOrEmpty(yw_port))
            {
                // ushort.Parse throws FormatException or OverflowException when the stored port is
                // not a whole number in 0..65535, which would abort OnCreate.
                baseclass.ERPcommClient.YwPort = ushort.Parse(yw_port);
            }
            // The device id is handed to GyERP as DriverNo before any login starts.
            baseclass.GyERP.DriverNo = Tools.DeviceID;

            // Menu labels map in order to Menu1_Click through Menu5_Click: exit, reset data, login
            // server, Bluetooth printer and Bluetooth scale settings.
            menu = new TitleBar(this, "登陆页", new string[] { "退出", "初始化数据", "设置登陆服务器", "蓝牙打印设置", "蓝牙电子秤设置" });
            this.menu.Menu1_Click += delegate
            {
                Tools.EXIT(this);
            };
            // Reset asks twice: a plain confirmation, then an addition question that must be
            // answered before ClearApp runs.
            this.menu.Menu2_Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("警告：");
                builder.SetMessage($"所有数据都将删除，恢复初始状态，确定重置吗？");
                builder.SetNegativeButton("确定", (_o, _e) =>
                {
                    // 准备输入框(EditText)
                    var input = new EditText(this);
                    // A numeric keyboard and a two-character limit suit the answer, which always
                    // has two digits.
                    input.InputType = Android.Text.InputTypes.ClassNumber;
                    input.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(2) });
                    input.Gravity = Android.Views.GravityFlags.Center;
                    // Random.Next excludes its upper bound, so li_a is 1..9 and li_b is 10..19,
                    // giving a sum of 11..27; for example 4 + 15 asks for 19.
                    int li_a = new Random().Next(1, 10);
                    int li_b = new Random().Next(10, 20);
                    int li_result = li_a + li_b;
                    string ls_info = $"{li_a} + {li_b} = ?";
                    // 准备产生对话框的Builder
                    var builder2 = new AlertDialog.Builder(this);
                    builder2.SetTitle("警告：");
                    builder2.SetMessage($"为防止误触,请输入表达式计算结果:\r\n{ls_info}\r\n请再次确认!!!\r\n所有数据都将删除，恢复初始状态，确定重置吗？");
                    builder2.SetView(input);
                    // 添加“是”按钮
                    builder2.SetNegativeButton("确定", (_o2, _e2) =>
                    {
                        // The trimmed text is compared as a string, so "19" matches 19 while
                        // anything else, an empty field included, shows the error and leaves all
                        // data untouched.
                        string ls_Code = input.Text.Trim();
                        if(ls_Code != li_result.ToString())
                        {
                            BaseActivity.ShowAlter(this, "计算结果错误", "提示：");
                            return;
                        }
                        // ClearApp does the deletion on its own thread and restarts the app
                        // afterwards.
                        this.ClearApp();
                    });
                    // 添加“否”按钮
                    builder2.SetNeutralButton("取消", (_o2, _e2) =>
                    {
                    });
                    //使用Builder创建出对话框对象
                    UIBuilderShow(this, builder2);
                });
                builder.SetNeutralButton("取消", (_o, _e) =>
                {
                });
                //使用Builder创建出对话框对象
                UIBuilderShow(this, builder);
            };
            this.menu.Menu3_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(YWSettingActivity)));
            };
            this.menu.Menu4_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(BluetoothActivity)));
            };
            this.menu.Menu5_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(BluetoothWeighActivity)));
            };
            // Back exits straight away through Tools.EXIT, without a confirmation step.
            this.menu.Back_Click += delegate
            {
                //直接退出,强制调过menu退出确认
                Tools.EXIT(this);
            };
            baseclass.SqliteHelper.as_online = "online";
            // Tools.LoginDate is stamped with the time this screen opened, before any login
            // attempt.
            Tools.LoginDate = DateTime.Now;
            // AutoLogin returns at once unless a saved password and a login date within seven days
            // exist; otherwise its background thread starts now, while the spinners below are
            // still being filled.
            AutoLogin();
            this.txt_title.Text = "管理员登陆";
            // Placeholder-only adapters are set first; the company adapter is replaced from
            // comnamelist just below.
            sp_comPany.Adapter = new SpinnerAdapter(this, new string[] { "请选择公司" });
            sp_Group.Adapter = new SpinnerAdapter(this, new string[] { "请选择用户组" });
            sp_userName.Adapter = new SpinnerAdapter(this, new string[] { "请选择用户名" });
            string Defaultcomname = baseclass.MysysSet.of_GetMySysSet("default", "comname", "");
            string defaultgroup = baseclass.MysysSet.of_GetMySysSet("default", "group", "");
            string defaultusername = baseclass.MysysSet.of_GetMySysSet("default", "username", "");
            string defaultpassword = baseclass.MysysSet.of_GetMySysSet("default", "password", "");
            // A manual login with remember-password checked writes this password, so the checkbox
            // is restored to match when one is found.
            if (!string.IsNullOrEmpty(defaultpassword))
            {
                et_passWord.Text = defaultpassword;
                cb_RememberPassword.Checked = true;

            }
            // comnamelist holds the known companies; only the values are shown, after the
            // placeholder, in the order the dictionary's keys are enumerated.
            Dictionary<string, string> comnames = baseclass.MysysSet.of_GetMySysSetItem("comnamelist");
            List<string> ls_comnames = new List<string>();
            ls_comnames.Add("请选择公司");
            foreach (string ld_key in comnames.Keys)
            {
                ls_comnames.Add(comnames[ld_key]);
            }
            sp_comPany.Adapter = new SpinnerAdapter(this, ls_comnames.ToArray());
            // A count of 2 means one real company plus the placeholder, so that company is
            // preselected and its row is hidden later.
            if (ls_comnames.Count == 2)
            {
                sp_comPany.SetSelection(1);
            }
            // The saved company, if still listed, overrides the single-company choice and is
            // written to ErpEntity.ComName; the ItemSelected handler is attached only after this,
            // so the group list fills when the spinner reports its selection.
            if (ls_comnames.IndexOf(Defaultcomname) != -1)
            {
                sp_comPany.SetSelection(ls_comnames.IndexOf(Defaultcomname));
                sp_comPany.PerformItemClick(null, ls_comnames.IndexOf(Defaultcomname), 0);
                ErpEntity.ComName = Defaultcomname;
            }
            // Any pick, the placeholder included, sets ErpEntity.ComName and reloads groups from
            // the local mygroup table; TV devices skip this because their spinners are fixed
            // further down.
            this.sp_comPany.ItemSelected += ((s, e) =>
            {
                if (Tools.IsTvDevice(this))
                {
                    return;
                }
                Spinner spinner = (Spinner)s;
                ErpEntity.ComName = spinner.GetItemAtPosition(e.Position).ToString();
                //查询下面用户组
                DataTable ldt_group = new DataTable();
                // Parameters are passed as "@name=value" strings in the order they appear in the
                // SQL.
                ldt_group = BaseSql.ExecuteDataTable("select gid,groupname from mygroup where comname=@comname", new string[] { "@comname=" + ErpEntity.ComName });
                if (ldt_group != null && ldt_group.Rows.Count > 0)
                {
                    List<string> ls_groups = new List<string>();
                    ls_groups.Add("请选择用户组");
                    // li_SelectIndex is the DataTable row index of the saved group; adding one
                    // skips the placeholder, so a saved group in row 2 lands on spinner position
                    // 3.
                    int li_SelectIndex = -1;
                    foreach (DataRow ldr_group in ldt_group.Rows)
                    {
                        ls_groups.Add(ldr_group["groupname"]?.ToString());
                        if (defaultgroup == ldr_group["groupname"]?.ToString())
                        {
                            li_SelectIndex = ldt_group.Rows.IndexOf(ldr_group);
                        }
                    }
                    sp_Group.Adapter = new SpinnerAdapter(this, ls_groups.ToArray());
                    if (li_SelectIndex != -1)
                    {
                        sp_Group.SetSelection(li_SelectIndex + 1);
                        sp_Group.PerformItemClick(null, li_SelectIndex + 1, 0);
                        // Returning here skips the single-group default, since the saved group has
                        // already been chosen.
                        return;
                    }
                    //仅只有两个数据，默认选择第一个非请选择项目
                    if (ls_groups.Count == 2)
                    {
                        sp_Group.SetSelection(1);
                    }
                }
                else { sp_Group.Adapter = new SpinnerAdapter(this, new string[] { "请选择用户组" }); }

            });
            // Looks up the gid for the chosen group name; when none is found, as for the
            // placeholder, all users of the company are listed instead of one group's users.
            this.sp_Group.ItemSelected += ((s, e) =>
            {
                if (Tools.IsTvDevice(this))
                {
                    return;
                }
                Spinner spinner = (Spinner)s;
                string ls_groupname = spinner.GetItemAtPosition(e.Position).ToString();
                // ErpEntity.ComName was set by the company handler, so the group lookup is scoped
                // to the current company.
                string ls_gid = BaseSql.ExecuteScalar("select gid from mygroup where comname=@comname and groupname=@groupname",
                    new string[] { "@comname=" + ErpEntity.ComName, "@groupname=" + ls_groupname });
                //查询组下用户
                DataTable ldt_group = new DataTable();
                if (string.IsNullOrEmpty(ls_gid))
                {
                    ldt_group = BaseSql.ExecuteDataTable("select uid,username from myuser where comname=@comname", new string[] { "@comname=" + ErpEntity.ComName });
                }
                else
                {
                    ldt_group = BaseSql.ExecuteDataTable("select uid,username from myuser where comname=@comname and gid=@gid",
                        new string[] { "@comname=" + ErpEntity.ComName, "@gid=" + ls_gid });
                }
                // Same pattern as the group list: a placeholder first, the saved user name
                // preselected when present, otherwise a single user chosen automatically.
                if (ldt_group != null && ldt_group.Rows.Count > 0)
                {
                    List<string> ls_users = new List<string>();
                    ls_users.Add("请选择用户名");
                    int li_SelectIndex = -1;
                    foreach (DataRow ldr_group in ldt_group.Rows)
                    {
                        ls_users.Add(ldr_group["username"]?.ToString());
                        if (defaultusername == ldr_group["username"]?.ToString())
                        {
                            li_SelectIndex = ldt_group.Rows.IndexOf(ldr_group);
                        }
                    }
                    sp_userName.Adapter = new SpinnerAdapter(this, ls_users.ToArray());
                    // Row index plus one again accounts for the placeholder at position 0.
                    if (li_SelectIndex != -1)
                    {
                        sp_userName.SetSelection(li_SelectIndex + 1);
                        sp_userName.PerformItemClick(null, li_SelectIndex + 1, 0);
                        return;
                    }
                    //仅只有两个数据，默认选择第一个非请选择项目
                    if (ls_users.Count == 2)
                    {
                        sp_userName.SetSelection(1);
                    }
                }
                else { sp_userName.Adapter = new SpinnerAdapter(this, new string[] { "请选择用户名" }); }

            });
            //添加监听按钮 
            this.btn_register.Click += delegate
            {
                // RegisterActivity gets from=login, and this screen finishes, so coming back needs
                // a fresh LoginActivity.
                Intent intent = new Intent();
                Bundle data = new Bundle();

                data.PutString("from", "login");
                intent.PutExtras(data);
                intent.SetClass(this, typeof(RegisterActivity));
                this.StartActivity(intent);
                OverridePendingTransition(Resource.Animation.base_fade_in, Resource.Animation.base_fade_out);
                Finish();
            };
            // Refresh asks for confirmation, then throws away all cached login lists and defaults.
            this.btn_refresh.Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("警告：");
                builder.SetMessage($"刷新将清除所有登陆数据，可能需要一定时间，确定刷新吗？");
                builder.SetNegativeButton("确定", (_o, _e) =>
                {
                    //清除登陆信息
                    baseclass.MysysSet.of_DelMySysSet("comnamelist");
                    // Local company, group and user lists and the saved defaults are wiped;
                    // StartPageActivity is then started so they can be rebuilt.
                    baseclass.BaseSql.ExecuteNonQuery("delete from mygroup");
                    baseclass.BaseSql.ExecuteNonQuery("delete from myuser");
                    baseclass.MysysSet.of_SetMySysSet("default", "comname", "", "");
                    baseclass.MysysSet.of_SetMySysSet("default", "group", "", "");
                    baseclass.MysysSet.of_SetMySysSet("default", "username", "", "");
                    baseclass.MysysSet.of_SetMySysSet("default", "password", "", "");

                    UIToast("已清除缓存,准备刷新");
                    //重新初始化会话
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                    //页面跳转
                    OverridePendingTransition(Resource.Animation.base_fade_in, Resource.Animation.base_fade_out);
                    //登陆页退出
                    Finish();
                });
                builder.SetNeutralButton("取消", (_o, _e) =>
                {
                });
                //使用Builder创建出对话框对象
                UIBuilderShow(this, builder);
            };
            this.btn_login.Click += Btn_login_Click;
            
            // Toggling remember-password hides the soft keyboard and the clear icon, so the icon
            // does not stay over the field.
            this.cb_RememberPassword.CheckedChange += (o, e) =>
             {
                //隐藏软键盘
                var inputMethodManager = GetSystemService(InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                if (inputMethodManager != null)
                {
                    inputMethodManager.HideSoftInputFromWindow(Window.DecorView.WindowToken, 0);
                }
                UIVisibility(iv_pwdClear, Android.Views.ViewStates.Gone);
            };
            // Each edit that leaves text shows the clear icon and starts a new thread that hides
            // it 2 seconds later, so the icon disappears 2 seconds after an edit even while typing
            // continues.
            et_passWord.AfterTextChanged += (o, e) =>
            {
                if(e.Editable.ToString().Length > 0)
                {
                    UIVisibility(iv_pwdClear, Android.Views.ViewStates.Visible);
                    new Thread(new ThreadStart(() => {
                            Thread.Sleep(2000);
                            UIVisibility(iv_pwdClear, Android.Views.ViewStates.Gone);
                         })).Start();
                   
                }
                else
                {
                    UIVisibility(iv_pwdClear, Android.Views.ViewStates.Gone);
                }
            };
            iv_pwdClear.Click += (o, e) =>
            {
                // Clearing the text triggers AfterTextChanged again, which hides the icon through
                // the empty-text branch.
                et_passWord.Text = "";
            };
            // Focus starts on the company spinner, which matters for key navigation where
            // FocusChange listeners are used.
            this.sp_comPany.RequestFocus();
            //android 焦点事件
            this.et_passWord.OnFocusChangeListener = new FocusChange(this);
            this.sp_comPany.OnFocusChangeListener = new FocusChange(this);
            this.sp_Group.OnFocusChangeListener = new FocusChange(this);
            this.sp_userName.OnFocusChangeListener = new FocusChange(this);
            this.cb_RememberPassword.OnFocusChangeListener = new FocusChange(this);
            this.btn_login.OnFocusChangeListener = new FocusChange(this);
            this.btn_refresh.OnFocusChangeListener = new FocusChange(this);
            this.btn_register.OnFocusChangeListener = new FocusChange(this);
            this.cb_debug.OnFocusChangeListener = new FocusChange(this);
            /*电视不登陆,不初始化,直接进入*/
            if (Tools.IsTvDevice(this))
            {
                // On a TV the group and user spinners hold one fixed entry without a placeholder,
                // with the device id as user name; the ItemSelected handlers return early, so
                // these entries are never replaced.
                this.sp_Group.Adapter = new SpinnerAdapter(this, new string[] { "电视" });
                this.sp_userName.Adapter = new SpinnerAdapter(this, new string[] { Tools.DeviceID });
                this.sp_userName.SetSelection(0);
                this.et_passWord.Focusable = true;
            }
            //隐藏选择公司
            new Thread(new ThreadStart(() => {
                // The 100 ms delay lets the adapters set above take effect before the visibility
                // check runs on the UI thread; OnWindowFocusChanged repeats the same check.
                Thread.Sleep(100);
                RunOnUiThread(() =>
                {
                    // Count 2 means one real choice plus the placeholder, so there is nothing for
                    // the user to pick.
                    if (sp_comPany.Adapter.Count == 2)
                    {
                        rl_Company.Visibility = Android.Views.ViewStates.Gone;
                    }
                    if (sp_Group.Adapter.Count == 2)
                    {
                        rl_Group.Visibility = Android.Views.ViewStates.Gone;
                    }
                });
             })).Start();
        }

        protected override void OnStart()
        {
            base.OnStart();
        }
        /// <summary>
        /// Repeats the single-choice hiding each time the window gains focus, which also covers
        /// group lists that the company selection filled after OnCreate.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            if (hasFocus)
            {
                if (sp_comPany.Adapter.Count == 2)
                {
                    rl_Company.Visibility = Android.Views.ViewStates.Gone;
                }
                if (sp_Group.Adapter.Count == 2)
                {
                    rl_Group.Visibility = Android.Views.ViewStates.Gone;
                }
            }
        }
        /// <summary>
        /// Validates the selections, then runs the YW login on a worker thread and, on success, a
        /// nested thread that finishes the ERP login, saves settings and picks the entry URL.
        /// </summary>
        private void Btn_login_Click(object sender, EventArgs e)
        {
            //隐藏软键盘
            var inputMethodManager = GetSystemService(InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            if (inputMethodManager != null)
            {
                inputMethodManager.HideSoftInputFromWindow(Window.DecorView.WindowToken, 0);
            }
            UIVisibility(iv_pwdClear, Android.Views.ViewStates.Invisible);
            // SelectedItem text is taken on the UI thread before any worker starts, so later
            // spinner changes do not affect this attempt.
            var comname = sp_comPany.SelectedItem?.ToString();
            var group = sp_Group.SelectedItem?.ToString();
            var username = sp_userName.SelectedItem?.ToString();
            var password = et_passWord.Text;
            // Checks run in order: company, user name, empty password, then a length under 3; the
            // group is not checked, and its displayed text is what gets saved as the default
            // group.
            if (comname.StartsWith("请选择"))
            {
                ShowAlter(this, "请选择正确的公司", "提示：");

            }
            else if (username.StartsWith("请选择"))
            {
                ShowAlter(this, "请选择正确的用户名", "提示：");
            }
            else if (password == "")
            {
                ShowAlter(this, "请输入密码", "提示：");
            }
            else if (password.Length < 3)
            {
                ShowAlter(this, "密码不正确-1", "提示：");
            }
            else
            {
                //本地登陆，获取系统授权版本
                var info = PackageManager.GetPackageInfo(PackageName, 0);

                // The progress message stays until a failure path hides it or the activity
                // finishes.
                menu.ShowMessage("正在登陆,请稍后...");
                //线程连接登陆
                new Thread(() =>
                {
                    // Each failure path hides the progress message, shows an alert and returns;
                    // ShowAlter and menu are called from this worker thread.
                    if (!Tools.IsInternet())
                    {
                        menu.HideMessage();
                        ShowAlter(this, $"登陆失败:{"无法连接网络"}", "提示：");
                        return;
                    }
                    var module = "gardalin";
                    var p1 = "MO";
                    var p2 = info.VersionName;
                    var p3 = info.VersionCode.ToString();
                    // LoginResult is attached so ERPcommClient can report progress text; it is
                    // detached when init or the YW login fails and stays attached after success.
                    baseclass.ERPcommClient.DispStepHandle += this.LoginResult;
                    // of_initYW(0) has to return "OK" before Login_YW; any other text is shown to
                    // the user as the reason.
                    string ls_ret = baseclass.ERPcommClient.of_initYW(0);
                    if (ls_ret != "OK")
                    {
                        baseclass.ERPcommClient.DispStepHandle -= this.LoginResult;
                        menu.HideMessage();
                        ShowAlter(this, $"Init登陆失败:{ls_ret}", "提示：");
                        return;
                    }
                    DataTable resultTable;
                    DataTable ipTable;
                    string ls_error;
                    // Login_YW yields a result table holding update files and notes, an ip table
                    // whose first row gives the ERP server, and an error text on failure.
                    if (!baseclass.ERPcommClient.Login_YW(comname, username, password, module, p1, p3, out resultTable, out ipTable,out ls_error))
                    {
                        menu.HideMessage();
                        ShowAlter(this, $"登陆失败:{ls_error}", "提示：");
                        return;
                    }
                    // The per-user database path company/user is set first, then the settings
                    // table is created on SqliteHelper.dbConnection.
                    baseclass.SqliteHelper.UserDB = $"{comname}/{username}";
                    baseclass.MysysSet.CreateSysParamTable(SqliteHelper.dbConnection);
                    string ls_Ip = ipTable.Rows[0]["ip"].ToString();
                    var li_index = ls_Ip.IndexOf(":");
                    var ls_port = baseclass.GYstring.of_MidStr(ls_Ip, li_index + 1);
                    ls_Ip = baseclass.GYstring.of_LeftStr(ls_Ip, li_index);
                    // Non-empty ERPIP and ERPPort settings replace the address the server
                    // returned.
                    var ERPIP = baseclass.MysysSet.of_GetMySysSet("default", "ERPIP", ""); ;
                    var ERPPort = baseclass.MysysSet.of_GetMySysSet("default", "ERPPort", ""); ;
                    if (!string.IsNullOrEmpty(ERPIP))
                    {
                        ls_Ip = ERPIP;
                    }
                    if (!string.IsNullOrEmpty(ERPPort))
                    {
                        ls_port = ERPPort;
                    }
                    // The ip table is also written to the console as JSON.
                    var rec = JsonHelper.DatatableToJson(ipTable);
                    System.Console.WriteLine(rec);
                    // The nested updatefiles table from row 0 gets memo and ismust added as
                    // columns, so MainActivity receives them in one table.
                    DataTable ldt_updatefiles = baseclass.gydatatable.of_GetDataTable(resultTable, 0, "updatefiles");
                    var ls_memo = baseclass.gydatatable.of_GetData(resultTable, 0, "memo", "", true);
                    var ls_ismust = baseclass.gydatatable.of_GetData(resultTable, 0, "ismust", "", true);
                    baseclass.gydatatable.of_AddColumn(ldt_updatefiles, "memo", ls_memo);
                    baseclass.gydatatable.of_AddColumn(ldt_updatefiles, "ismust", ls_ismust);
                    // Account and database name are both fixed to "main" and saved below for
                    // AutoLogin to reuse.
                    var ls_DbAccount = "main";
                    var ls_DbName= "main";
                    // The second stage runs on its own thread; the outer thread returns right
                    // after starting it.
                    new Thread(() =>
                    {
                        baseclass.gnv_app.ERPserverIpPort = ls_Ip;
                        baseclass.gnv_app.DbAccount = ls_DbAccount;
                        baseclass.gnv_app.DbName = ls_DbName;
                        //登陆到套帐
                        menu.ShowMessage($"正在登陆套帐{ls_DbAccount},请稍后...");
                        string ls_Token;
                        // Login_ERP fills gnv_app.MyUser directly and returns its error text
                        // through ls_Token on failure.
                        if (!baseclass.ERPcommClient.Login_ERP(ls_Ip, ls_port, ls_DbAccount, out ls_Token, out baseclass.gnv_app.MyUser))
                        {
                            menu.HideMessage();
                            ShowAlter(this, $"登陆套帐失败:{ls_Token}", "提示：");
                            return;
                        }
                        // Token expiry is saved as three hours from now in UTC, while logindate
                        // uses local time, which AutoLogin compares with local now.
                        baseclass.MysysSet.of_SetMySysSet("default", "login-token", baseclass.ERPcommClient.ClientToken, "");
                        baseclass.MysysSet.of_SetMySysSet("default","token-duetime", DateTime.UtcNow.AddHours(3).ToString("yyyy-MM-dd HH:mm:ss"),"");
                        baseclass.MysysSet.of_SetMySysSet("default", "ServerIP", ls_Ip, "");
                        baseclass.MysysSet.of_SetMySysSet("default", "ServerPort", ls_port, "");
                        baseclass.MysysSet.of_SetMySysSet("default", "DbAccount", ls_DbAccount, "");
                        baseclass.MysysSet.of_SetMySysSet("default", "DbName", ls_DbName, "");
                        baseclass.MysysSet.of_SetMySysSet("default", "logindate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "");
                        baseclass.MysysSet.of_SetMySysSet("default", "comname", comname, "");
                        baseclass.MysysSet.of_SetMySysSet("default", "group", group, "");
                        baseclass.MysysSet.of_SetMySysSet("default", "username", username, "");
                        // Saving the password only when remember is checked, and clearing it
                        // otherwise, is what turns AutoLogin on or off for the next start.
                        if (cb_RememberPassword.Checked)
                        {
                            baseclass.MysysSet.of_SetMySysSet("default", "password", password, "");
                        }
                        else
                        {
                            baseclass.MysysSet.of_SetMySysSet("default", "password", "", "");
                        }
                        // Only a checked box changes IsDebug; an unchecked box leaves its current
                        // value.
                        if (cb_debug.Checked)
                        {
                            Tools.IsDebug = true;
                        }
                        ErpEntity.ComName = comname;
                        ErpEntity.UserName = username;
                        ErpEntity.PassWord = password;
                        ErpEntity.ErpName = ls_DbName;

                        //生成菜单
                        AppMenu.GetMenu(Tools.IsApkInDebug(this));

                        //启动更新线程
                        BillUpdate.SyncGoodsNo(100);
                        //公司名称
                        var ls_company = baseclass.ERPcommClient.GetValue("mysysset", "itemvalue", "itemtype,itemname",
                            "company,companyname", "");
                        // The company name read from the remote mysysset table is copied into the
                        // local company settings.
                        baseclass.MysysSet.of_SetMySysSet("company", "companyname", ls_company, "");
                        //加载到服务器地址
                        menu.ShowMessage($"正在检查系统配置,请稍后...");
                        // GetLoginUrl receives the package name as appid to select the entry
                        // points configured for this app.
                        baseclass.SafeDictionary<string, string> ds_dyn_args = new baseclass.SafeDictionary<string, string>();
                        ds_dyn_args.Add("appid", this.PackageName);
                        DataTable ldt_web;
                        // The call has to return "OK"; its table then decides the entry: no rows
                        // stops with an alert, one row is stored directly, several rows open a
                        // chooser.
                        string ls_ret2 = YWcommClient.RunSrc_ReturnDatatable("GetLoginUrl", "GetUrl", ds_dyn_args, "取到url", out ldt_web);
                        if (ls_ret2 != "OK")
                        {
                            menu.HideMessage();
                            ShowAlter(this, $"获取登录信息出错:{ls_ret2}", "提示：");
                            return;
                        }
                        if (baseclass.gydatatable.RowCount(ldt_web) == 0)
                        {
                            menu.HideMessage();
                            ShowAlter(this, $"未配置登陆信息:{"请联系管理员"}", "提示：");
                            return;
                        }
                        else if (ldt_web.Rows.Count == 1)
                        {
                            // Fields are read from row 0, with "" used when a value is missing.
                            var url = baseclass.gydatatable.of_GetData(ldt_web, 0, "url", "", true);
                            var target = baseclass.gydatatable.of_GetData(ldt_web, 0, "target", "", true);
                            var name = baseclass.gydatatable.of_GetData(ldt_web, 0, "NAME", "", true);
                            var isheader = baseclass.gydatatable.of_GetData(ldt_web, 0, "isheader", "", true);
                            // An empty url stops the login with an alert naming the user and
                            // company.
                            if (string.IsNullOrEmpty(url))
                            {
                                menu.HideMessage();
                                ShowAlter(this, $"获取登录信息为空:user:{username},comname:{comname}", "提示：");
                                return;
                            }
                            // The same four app keys are written by LoginChioe for the chooser
                            // path.
                            baseclass.MysysSet.of_SetMySysSet("app", "app.url", url, "");
                            baseclass.MysysSet.of_SetMySysSet("app", "app.target", target, "");
                            baseclass.MysysSet.of_SetMySysSet("app", "app.name", name, "");
                            baseclass.MysysSet.of_SetMySysSet("app", "app.isheader", isheader, "");
                        }
                        else
                        {
                            /*弹出窗体让点击表,转向对应的地址*/
                            AlertDialog alertDialog = null;
                            // The builder is created on the worker thread, while the dialog itself
                            // is built and shown on the UI thread.
                            AlertDialog.Builder builder = null;
                            builder = new AlertDialog.Builder(this);

                            List<string> ls_comnames = new List<string>();
                            foreach (DataRow ldr in ldt_web.Rows)
                            {
                                // Chooser items follow row order, so the clicked index Which is
                                // also the DataTable row passed to LoginChioe.
                                ls_comnames.Add(baseclass.gydatatable.of_GetData(ldr, "NAME", "", true));
                            }

                            RunOnUiThread(() =>
                            {
                                // The dialog cannot be cancelled, so the user has to pick a
                                // system; the progress message is left showing.
                                alertDialog = builder.SetIcon(Resource.Drawable.test).SetTitle("请选择登录的系统:").SetItems(ls_comnames.ToArray(), delegate (object _o, DialogClickEventArgs _e)
                                {
                                    LoginChioe(ldt_web.Rows[_e.Which], ldt_updatefiles);
                                }).SetCancelable(false).Create();
                                alertDialog.Show();
                            });
                            // Returning skips the direct start below; LoginChioe opens
                            // MainActivity for this path instead.
                            return;
                        }
                        // Single-row path: MainActivity starts on the UI thread with the
                        // update-file table as JSON under UpFiles, then the login screen finishes.
                        RunOnUiThread(() =>
                        {
                            Intent intent = new Intent();
                            Bundle data = new Bundle();

                            data.PutString("UpFiles", baseclass.Json.DataTableToJson(ldt_updatefiles));

                            intent.PutExtras(data);
                            intent.SetClass(this, typeof(MainActivity));
                            this.StartActivity(intent);
                            OverridePendingTransition(Resource.Animation.zoomin, Resource.Animation.zoomout);
                            Finish();
                        });
                    }).Start();
                    // The outer worker ends here; everything after the YW login happens in the
                    // nested thread.
                    return;
                }).Start();
            }
        }
        /// <summary>
        /// Runs from the chooser click on the UI thread: stores the chosen row's url, target, NAME
        /// and isheader under the app keys as the single-row path does, then opens MainActivity
        /// with the update files; an empty url leaves the user on this screen with an alert.
        /// </summary>
        private void LoginChioe(DataRow row, DataTable ldt_updatefiles)
        {
            var url = baseclass.gydatatable.of_GetData(row, "url", "", true);
            var target = baseclass.gydatatable.of_GetData(row, "target", "", true);
            var name = baseclass.gydatatable.of_GetData(row, "NAME", "", true);
            var isheader = baseclass.gydatatable.of_GetData(row, "isheader", "", true);
            if (string.IsNullOrEmpty(url))
            {
                menu.HideMessage();
                ShowAlter(this, $"获取登录信息为空", "提示：");
                return;
            }
            baseclass.MysysSet.of_SetMySysSet("app", "app.url", url, "");
            baseclass.MysysSet.of_SetMySysSet("app", "app.target", target, "");
            baseclass.MysysSet.of_SetMySysSet("app", "app.name", name, "");
            baseclass.MysysSet.of_SetMySysSet("app", "app.isheader", isheader, "");

            Intent intent = new Intent();
            Bundle data = new Bundle();

            data.PutString("UpFiles", baseclass.Json.DataTableToJson(ldt_updatefiles));

            intent.PutExtras(data);
            intent.SetClass(this, typeof(MainActivity));
            this.StartActivity(intent);
            OverridePendingTransition(Resource.Animation.zoomin, Resource.Animation.zoomout);
            Finish();
        }
        /// <summary>
        /// Returns without a message unless a saved password and a parseable login date no older
        /// than seven days exist; it then replays the two-stage login using saved values instead of
        /// the spinners.
        /// </summary>
        private void AutoLogin()
        {
            //自动登陆系统
            string defaultlogindate = baseclass.MysysSet.of_GetMySysSet("default", "logindate", "");
            string defaultpassword = baseclass.MysysSet.of_GetMySysSet("default", "password", "");
            if (string.IsNullOrEmpty(defaultpassword)) { return; }//无密码，不能自动登陆
            if (string.IsNullOrEmpty(defaultlogindate)) { return; }//无登陆时间，不能自动登陆
            DateTime ldt_logindate;
            if (!DateTime.TryParse(defaultlogindate, out ldt_logindate)) { return; }//时间不是有效的
            // A login date of day 1 at 09:00 allows auto login until day 8 at 09:00; after that
            // AddDays(7) is earlier than now and the user must log in by hand.
            if (ldt_logindate.AddDays(7) < DateTime.Now) { return; }//超过7天未登录,密码失效
            var info = PackageManager.GetPackageInfo(PackageName, 0);
            var comname = baseclass.MysysSet.of_GetMySysSet("default", "comname", "");
            var group = baseclass.MysysSet.of_GetMySysSet("default", "group", "");
            var username = baseclass.MysysSet.of_GetMySysSet("default", "username", "");
            var password = baseclass.MysysSet.of_GetMySysSet("default", "password", "");
            // Server address and account come from what the last manual login saved; ERPIP and
            // ERPPort override them as in Btn_login_Click.
            var ls_Ip = baseclass.MysysSet.of_GetMySysSet("default", "ServerIP", "");
            var ls_port = baseclass.MysysSet.of_GetMySysSet("default", "ServerPort", "");
            var ls_DbAccount = baseclass.MysysSet.of_GetMySysSet("default", "DbAccount", "");
            var ls_DbName = baseclass.MysysSet.of_GetMySysSet("default", "DbName", "");
            var ERPIP= baseclass.MysysSet.of_GetMySysSet("default", "ERPIP", "");
            var ERPPort = baseclass.MysysSet.of_GetMySysSet("default", "ERPPort", "");
            if (!string.IsNullOrEmpty(ERPIP))
            {
                ls_Ip = ERPIP;
            }
            if (!string.IsNullOrEmpty(ERPPort))
            {
                ls_port = ERPPort;
            }
            //线程连接登陆
            new Thread(() =>
            {
                if (!Tools.IsInternet())
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{"无法连接网络"}", "提示：");
                    return;
                }
                // The message names the saved company so the user can tell which account is being
                // restored.
                menu.ShowMessage($"正在自动登陆{comname},请稍后...");
                var module = "gardalin";
                var p1 = "MO";
                var p2 = info.VersionName;
                var p3 = info.VersionCode.ToString();
                baseclass.ERPcommClient.DispStepHandle += this.LoginResult;
                string ls_ret = baseclass.ERPcommClient.of_initYW(0);
                if (ls_ret != "OK")
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{ls_ret}", "提示：");
                    return;
                }
                DataTable resultTable;
                DataTable ipTable;
                string ls_error;
                // On success the per-user database and ErpEntity are set before the ERP stage,
                // with ErpName taken from the saved DbName.
                if (baseclass.ERPcommClient.Login_YW(comname, username, password, module, p1, p3, out resultTable, out ipTable,
                    out ls_error))
                {
                    baseclass.SqliteHelper.UserDB = $"{comname}/{username}";
                    baseclass.MysysSet.CreateSysParamTable(SqliteHelper.dbConnection);
                    ErpEntity.ComName = comname;
                    ErpEntity.UserName = username;
                    ErpEntity.PassWord = password;
                    ErpEntity.ErpName = ls_DbName;
                    DataTable ldt_updatefiles = baseclass.gydatatable.of_GetDataTable(resultTable, 0, "updatefiles");
                    var ls_memo = baseclass.gydatatable.of_GetData(resultTable, 0, "memo", "", true);
                    var ls_ismust = baseclass.gydatatable.of_GetData(resultTable, 0, "ismust", "", true);
                    baseclass.gydatatable.of_AddColumn(ldt_updatefiles, "memo", ls_memo);
                    baseclass.gydatatable.of_AddColumn(ldt_updatefiles, "ismust", ls_ismust);
                    // Short pause before the ERP stage starts.
                    Thread.Sleep(50);
                    /*登陆到套帐*/
                    baseclass.gnv_app.ERPserverIpPort = ls_Ip;
                    baseclass.gnv_app.DbAccount = ls_DbAccount;
                    baseclass.gnv_app.DbName = ls_DbName;
                    menu.ShowMessage($"正在登陆套帐{ls_DbAccount},请稍后...");
                    string ls_Token;
                    // Same ERP login as the manual path, writing gnv_app.MyUser and returning its
                    // error text through ls_Token.
                    if (!baseclass.ERPcommClient.Login_ERP(ls_Ip, ls_port, ls_DbAccount, out ls_Token, out baseclass.gnv_app.MyUser))
                    {
                        menu.HideMessage();
                        ShowAlter(this, $"登陆套帐失败:{ls_Token}", "提示：");
                        return;
                    }
                    // Only the token and its expiry are saved again; logindate is not rewritten
                    // here, so the seven-day window keeps counting from the login that saved it.
                    baseclass.MysysSet.of_SetMySysSet("default", "login-token", baseclass.ERPcommClient.ClientToken, "");
                    baseclass.MysysSet.of_SetMySysSet("default", "token-duetime", DateTime.UtcNow.AddHours(3).ToString("yyyy-MM-dd HH:mm:ss"), "");
                    /*公司名称*/
                    var ls_company = baseclass.ERPcommClient.GetValue("mysysset", "itemvalue", "itemtype,itemname",
                           "company,companyname", "");
                    baseclass.MysysSet.of_SetMySysSet("company", "companyname", ls_company, "");
                    /*加载到服务器地址*/
                    menu.ShowMessage($"正在检查系统配置,请稍后...");
                    baseclass.SafeDictionary<string, string> ds_dyn_args = new baseclass.SafeDictionary<string, string>();
                    ds_dyn_args.Add("appid", this.PackageName);
                    DataTable ldt_web;
                    string ls_ret2 = YWcommClient.RunSrc_ReturnDatatable("GetLoginUrl", "GetUrl", ds_dyn_args, "取到url", out ldt_web);
                    if (ls_ret2 != "OK")
                    {
                        menu.HideMessage();
                        ShowAlter(this, $"获取登录信息出错:{ls_ret2}", "提示：");
                        return;
                    }
                    // RowCount is used for both checks; zero rows stops with an alert asking the
                    // user to contact the administrator.
                    if (baseclass.gydatatable.RowCount(ldt_web) == 0)
                    {
                        menu.HideMessage();
                        ShowAlter(this, $"未配置登陆信息:{"请联系管理员"}", "提示：");
                        return;
                    }
                    else if (baseclass.gydatatable.RowCount(ldt_web) == 1)
                    {
                        // Same single-row handling as the manual path, storing the fields under
                        // the app keys.
                        var url = baseclass.gydatatable.of_GetData(ldt_web, 0, "url", "", true);
                        var target = baseclass.gydatatable.of_GetData(ldt_web, 0, "target", "", true);
                        var name = baseclass.gydatatable.of_GetData(ldt_web, 0, "NAME", "", true);
                        var isheader = baseclass.gydatatable.of_GetData(ldt_web, 0, "isheader", "", true);
                        if (string.IsNullOrEmpty(url))
                        {
                            menu.HideMessage();
                            ShowAlter(this, $"获取登录信息为空:user:{username},comname:{comname}", "提示：");
                            return;
                        }
                        baseclass.MysysSet.of_SetMySysSet("app", "app.url", url, "");
                        baseclass.MysysSet.of_SetMySysSet("app", "app.target", target, "");
                        baseclass.MysysSet.of_SetMySysSet("app", "app.name", name, "");
                        baseclass.MysysSet.of_SetMySysSet("app", "app.isheader", isheader, "");
                    }
                    else
                    {
                        /*弹出窗体让点击表,转向对应的地址*/
                        AlertDialog alertDialog = null;
                        AlertDialog.Builder builder = null;
                        builder = new AlertDialog.Builder(this);

                        List<string> ls_comnames = new List<string>();
                        // Chooser items are built in row order so the clicked index matches the
                        // row handed to LoginChioe.
                        foreach (DataRow ldr in ldt_web.Rows)
                        {
                            ls_comnames.Add(baseclass.gydatatable.of_GetData(ldr, "NAME", "", true));
                        }

                        RunOnUiThread(() =>
                        {
                            alertDialog = builder.SetIcon(Resource.Drawable.test).SetTitle("请选择登录的系统:").SetItems(ls_comnames.ToArray(), delegate (object _o, DialogClickEventArgs _e)
                            {
                                LoginChioe(ldt_web.Rows[_e.Which], ldt_updatefiles);
                            }).SetCancelable(false).Create();
                            alertDialog.Show();
                        });
                        return;
                    }
                    /*生成菜单*/
                    AppMenu.GetMenu(Tools.IsApkInDebug(this));
                    /*启动更新线程*/
                    BillUpdate.SyncGoodsNo(100);

                    // Unlike the manual path, menu building and the update sync above run after
                    // the URL check, so they happen here only when exactly one row came back.
                    var intent = new Intent();
                    Bundle data = new Bundle();

                    data.PutString("UpFiles", baseclass.Json.DataTableToJson(ldt_updatefiles));
                    intent.PutExtras(data);
                    intent.SetClass(this, typeof(MainActivity));
                    StartActivity(intent);
                    OverridePendingTransition(Resource.Animation.zoomin, Resource.Animation.zoomout);
                    Finish();
                }
                else
                {
                    // Detaching here stops later progress text from reaching this activity after
                    // the failed attempt.
                    baseclass.ERPcommClient.DispStepHandle -= this.LoginResult;
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{ls_error}", "提示：");
                }
            }).Start();
        }


        /*
         * 回调输出
         */
        public string LoginResult(string as_Hint)
        {
            // Text containing "不正确" hides the progress message, any other text is shown as
            // progress, and "OK" is returned in both cases.
            if (as_Hint.Contains("不正确"))
            {
                menu.HideMessage();
                return "OK";
            }
            else
            {
                menu.ShowMessage($"{as_Hint}");

                return "OK";
            }
        }
        /// <summary>
        /// On a new thread, deletes the database folder, the log folders and the download folder,
        /// waits a second, then restarts at StartPageActivity on the UI thread and finishes this
        /// screen.
        /// </summary>
        private void ClearApp()
        {
           new Thread(() =>
            {
                menu.ShowMessage($"准备重置数据");
                var comname = ErpEntity.ComName;
                var username = ErpEntity.UserName;
                var me_id = Tools.GetMEID(this);
                if (string.IsNullOrEmpty(comname))
                {
                    comname = baseclass.MysysSet.of_GetMySysSet("default", "comname", "");
                }
                if (string.IsNullOrEmpty(username))
                {
                    username = baseclass.MysysSet.of_GetMySysSet("default", "username", "");
                }
                // The Log/ subfolder is deleted before its parent logPath, then the download
                // folder under appFolder.
                Tools.DeleteFolder(baseclass.SqliteHelper.dbDir);
                Tools.DeleteFolder(Log.logPath + "Log/");
                Tools.DeleteFolder(Log.logPath);
                Tools.DeleteFolder(Tools.appFolder + "down/");
                // The one-second pause keeps the reset message visible before the restart.
                Thread.Sleep(1000);
                menu.HideMessage();
                UIToast("已重置,正在重启应用");
                RunOnUiThread(()=>
                {
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                    //页面跳转
                    OverridePendingTransition(Resource.Animation.base_fade_in, Resource.Animation.base_fade_out);
                    //登陆页退出
                    Finish();
                });

             }).Start();
        }
        #endregion
    }



}
