/*
 * Shows a login screen where the user picks a company, then a user group, then a user name from
 * locally stored lists and tables. Login then runs in two stages: first ERPcommClient.Login_YW,
 * then an account login through Login_ERP. OnCreate wires the controls and the title-bar menu, and
 * starts AutoLogin, which reuses the remembered password and connection settings when the last
 * saved login is less than seven days old. Btn_login_Click and AutoLogin do their network work on
 * background threads, save the chosen defaults through MysysSet and static holders such as
 * ErpEntity and gnv_app, and then leave for MainActivity or AccountsActivity. Menu items can also
 * reset all local data, set a server number, or check for an update package.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using baseclass;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Android.Content.PM;
using static baseclass.ERPcommClient;

namespace erp.print
{
    /// <summary>
    /// Listing keyboard, orientation and screen-size changes keeps Android from recreating the
    /// activity when the device rotates, so OnCreate does not run again and start a second
    /// auto-login or rebuild the pickers.
    /// </summary>
    [Activity(Label = "登陆页", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class LoginActivity : BaseActivity
    {
        /// <summary>
        /// Title bar that holds the four-item menu; worker threads also use it to show and hide the
        /// progress message.
        /// </summary>
        TitleBar menu;

        /// <summary>
        /// The three pickers form a cascade: choosing a company refills the group picker, and
        /// choosing a group refills the user picker. Each list holds a "请选择" placeholder at
        /// position 0, which the login check rejects.
        /// </summary>
        Spinner sp_comPany;
        Spinner sp_Group;
        Spinner sp_userName;
        EditText et_passWord;
        CheckBox cb_RememberPassword;
        TextView txt_title;
        Button btn_login;
        Button btn_register;
        Button btn_refresh;
        ImageView iv_pwdClear;
        TextView txt_Version;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The window feature must be requested before SetContentView, because Android rejects
            // feature requests once content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.Login);

            //获取登录窗口中的控件对象
            sp_comPany = (Spinner)FindViewById(Resource.Id.sp_comPany);
            sp_Group = (Spinner)FindViewById(Resource.Id.sp_Group);
            sp_userName = (Spinner)FindViewById(Resource.Id.sp_userName);
            et_passWord = (EditText)FindViewById(Resource.Id.et_passWord);
            cb_RememberPassword = (CheckBox)FindViewById(Resource.Id.cb_RememberPassword);
            txt_title = (TextView)FindViewById(Resource.Id.txt_title);
            btn_login = (Button)FindViewById(Resource.Id.btn_login);
            btn_register = (Button)FindViewById(Resource.Id.btn_register);
            btn_refresh = (Button)FindViewById(Resource.Id.btn_refresh);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            txt_Version = FindViewById<TextView>(Resource.Id.txt_Version);
            string AppName = this.Resources.GetText(Resource.String.app_name);
            string AppCnName = this.Resources.GetText(Resource.String.app_cnname);
            string AppCopyright = this.Resources.GetText(Resource.String.app_copyright);
            // The package info read here feeds the version text and is also captured by the
            // update-check closure, which sends its VersionCode.
            PackageInfo pi = PackageManager.GetPackageInfo(PackageName, 0);
            var ls_Version = pi.VersionName;
            txt_Version.Text = $"{AppName}\n{AppCnName}\n{AppCopyright}\nVersion{ls_Version} 设备ID:{Tools.DeviceID}";
            // A server number saved earlier through the third menu item is applied at startup, so
            // the client uses that server without asking again. When nothing is stored, no server
            // number is set here.
            var ls_serverno = MysysSet.of_GetMySysSet("default", "serverno");
            if (!string.IsNullOrEmpty(ls_serverno))
            {
                ERPcommClient.of_initYW(GyConvert.of_ToInt32(ls_serverno));
                UIToast("默认服务器:"+ ls_serverno);
            }
            // The same device id shown on screen is also stored as GyERP.DriverNo.
            GyERP.DriverNo = Tools.DeviceID;
            // The menu strings map in order to Menu1_Click through Menu4_Click: exit, reset data,
            // set login server, check for updates.
            menu = new TitleBar(this, "登陆页", new string[] { "退出", "初始化数据", "设置登陆服务器", "手动检查更新" });
            menu.Menu1_Click += delegate
            {
                Tools.EXIT(this);
            };
            // Resetting needs two confirmations. The second one asks the user to solve a small
            // sum, so a stray tap cannot wipe the data.
            menu.Menu2_Click += delegate
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("警告：");
                builder.SetMessage("所有数据都将删除，恢复初始状态，确定重置吗？");
                builder.SetNegativeButton("确定", delegate
                {
                    EditText editText = new EditText(this);
                    editText.InputType = InputTypes.ClassNumber;
                    // The input is limited to two digits. That always fits the answer: the first
                    // addend is 1–9 and the second 10–19, so the sum lies between 11 and 28.
                    editText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(2) });
                    editText.Gravity = GravityFlags.Center;
                    var rand = new Random();
                    var product_date = rand.Next(1, 10);
                    var effective_date = rand.Next(10, 20);
                    // Worked example: Next(1, 10) gives 4 and Next(10, 20) gives 15, so the prompt
                    // reads "4 + 15 = ?" and li_result is 19.
                    var li_result = product_date + effective_date; //结果
                    var ls_str = $"{product_date} + {effective_date} = ?"; //表达式
                    AlertDialog.Builder builder1 = new AlertDialog.Builder(this);
                    builder1.SetTitle("警告：");
                    builder1.SetMessage("为防止误触,请输入表达式计算结果:\r\n" + ls_str + "\r\n请再次确认!!!\r\n所有数据都将删除，恢复初始状态，确定重置吗？");
                    builder1.SetView(editText);
                    builder1.SetNegativeButton("确定", delegate
                    {
                        var li_input = editText.Text.Trim();
                        // The trimmed input is compared as text with the decimal form of the sum.
                        // For the example above only "19" passes; any other entry shows an error
                        // and leaves the data untouched.
                        if (li_input != li_result.ToString())
                        {
                            ShowAlter(this, "计算结果错误", "提示：");
                            return;
                        }
                        // ClearApp is reached only after a correct answer.
                        ClearApp();
                    });
                    builder1.SetNeutralButton("取消", delegate { });
                    UIBuilderShow(this, builder1);
                });
                builder.SetNeutralButton("取消", delegate { });
                UIBuilderShow(this, builder);
            };
            // Asks for a server number. Empty input is rejected. Any other value is applied at
            // once through of_initYW and saved under default/serverno, which OnCreate reads on the
            // next start.
            menu.Menu3_Click += delegate
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                LayoutInflater inflater = LayoutInflater.From(this);
                var editText = new EditText(this);
                builder.SetView(editText);
                builder.SetTitle("提示：");
                builder.SetMessage("服务器编号");
                builder.SetNegativeButton("确定", (senderAlert, arg) =>
                {
                    var txtserver_no = editText.Text;
                    if (string.IsNullOrEmpty(txtserver_no))
                    {
                        UIToast("服务器编号不能为空");
                        return;
                    }
                    ERPcommClient.of_initYW(GyConvert.of_ToInt32(txtserver_no));
                    MysysSet.of_SetMySysSet("default", "serverno", txtserver_no);
                    UIToast("设置成功:" + txtserver_no);
                });
                builder.SetPositiveButton("取消", (senderAlert, arg) => { });
                UIBuilderShow(this, builder);
            };
            menu.Menu4_Click += delegate {
                // The update check calls the server, so it runs on its own thread instead of the
                // UI thread.
                new Thread(new ThreadStart(() =>
                {
                    menu.ShowMessage("正在检查更新,请稍后...");
                    var ls_comname = MysysSet.of_GetMySysSet("default", "comname");
                    DataTable ldt_Param = new DataTable();
                    // Request parameters are built as columns of a one-row DataTable through
                    // of_AddColumn. clientver carries the integer VersionCode captured in
                    // OnCreate, and comname carries the stored default company.
                    ldt_Param = gydatatable.of_AddColumn(ldt_Param, "appid", "padbarcode");
                    ldt_Param = gydatatable.of_AddColumn(ldt_Param, "clientver", pi.VersionCode.ToString());
                    ldt_Param = gydatatable.of_AddColumn(ldt_Param, "appcomname", "gardalin");
                    ldt_Param = gydatatable.of_AddColumn(ldt_Param, "ishand", "Y");
                    ldt_Param = gydatatable.of_AddColumn(ldt_Param, "comname", ls_comname);
                    var ls_ret = ERPcommClient.Client_YW.SendText("T-getupdatefiles", ldt_Param);
                    // When the reply cannot be read as a table, the progress message is hidden,
                    // the returned message is shown as a toast, and the check ends.
                    if (!ERPcommClient.Client_YW.GetDataTableReturn(ls_ret, out var ldt_ResultDt, out var msg))
                    {
                        menu.HideMessage();
                        UIToast(msg);
                        return;
                    }
                    menu.HideMessage();
                    // File name, size and version come from the first row of the nested
                    // updatefiles table, while memo and ismust come from the first row of the
                    // outer result.
                    DataTable ldt_UpFiles = ERPcommClient.GetSelectTable(ldt_ResultDt, "updatefiles");
                    var ls_filename = gydatatable.of_GetData(ldt_UpFiles, 0, "filename");
                    var ls_filesize = gydatatable.of_GetData(ldt_UpFiles, 0, "filesize");
                    var ls_ver = gydatatable.of_GetData(ldt_UpFiles, 0, "ver");
                    var ls_memo = gydatatable.of_GetData(ldt_ResultDt, 0, "memo");
                    var ls_ismust = gydatatable.of_GetData(ldt_ResultDt, 0, "ismust");
                    // Converts bytes to megabytes with up to two decimals. For example, 3145728
                    // bytes becomes "3MB" and 1572864 bytes becomes "1.5MB".
                    ls_filesize = $"{GyConvert.of_ToDecimal(ls_filesize) / 1024 / 1024:0.##}MB";
                    // An empty file name means there is no newer package. The size is formatted
                    // first but not used on this path.
                    if (string.IsNullOrEmpty(ls_filename))
                    {
                        ShowAlter(this, "当前程序已是最新版本", "提示：");
                        return;
                    }
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("更新提示：");
                    builder.SetMessage($"有新的更新包点击确定下载更新，确定更新吗？\n{ls_filename}\n大小:{ls_filesize}版本:{ls_ver}\n更新说明:{ls_memo}");
                    // Confirming passes the update file table as JSON under "UpFiles" to
                    // DownloadActivity and closes the login screen.
                    builder.SetNegativeButton("确定", delegate
                    {
                        Intent intent = new Intent();
                        Bundle bundle = new Bundle();
                        bundle.PutString("UpFiles", Json.DataTableToJson(ldt_UpFiles));
                        intent.PutExtras(bundle);
                        intent.SetClass(this, typeof(DownloadActivity));
                        StartActivity(intent);
                        OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                        Finish();
                    });
                    // When ismust is "Y", no cancel button is added. Together with
                    // SetCancelable(false), the dialog can then only be left by confirming the
                    // download.
                    if (ls_ismust != "Y")
                    {
                        builder.SetNeutralButton("取消", delegate { });
                    }
                    builder.SetCancelable(false);
                    UIBuilderShow(this, builder);
                })).Start();
            };
            // The title bar's back action exits the app, like the first menu item.
            menu.Back_Click += delegate
            {
                Tools.EXIT(this);
            };


            // Marks online mode and records the login time before either login path runs.
            SqliteHelper.as_online = "online";
            Tools.LoginDate = DateTime.Now;
            
            // AutoLogin runs before the pickers are filled. It works only from stored settings on
            // its own thread, and on success it leaves this activity.
            AutoLogin();
            txt_title.Text = "管理员登陆";
            // Placeholder adapters are set first, so each picker shows an item even when no stored
            // data exists.
            sp_comPany.Adapter = new SpinnerAdapter(this, new[] { "请选择公司" });
            sp_Group.Adapter = new SpinnerAdapter(this, new[] { "请选择用户组" });
            sp_userName.Adapter = new SpinnerAdapter(this, new[] { "请选择用户名" });
            var defaultname = MysysSet.of_GetMySysSet("default", "comname");
            var defaultgroup = MysysSet.of_GetMySysSet("default", "group");
            var defaultusername = MysysSet.of_GetMySysSet("default", "username");
            var defaultpassword = MysysSet.of_GetMySysSet("default", "password");
            // A remembered password is filled in and the box ticked, so the next login keeps
            // storing the password unless the user unticks it.
            if (!string.IsNullOrEmpty(defaultpassword))
            {
                et_passWord.Text = defaultpassword;
                cb_RememberPassword.Checked = true;
            }
            // The stored company list is shown by its values, not its keys, after the placeholder.
            var ldic_Comname = MysysSet.of_GetMySysSetItem("comnamelist");
            List<string> list_comname = new List<string>();
            list_comname.Add("请选择公司");
            foreach (var item in ldic_Comname.Keys)
            {
                list_comname.Add(ldic_Comname[item]);
            }
            sp_comPany.Adapter = new SpinnerAdapter(this, list_comname.ToArray());
            // With exactly one stored company the list has two entries, so index 1 (that company)
            // is preselected.
            if (list_comname.Count == 2) //登陆过一家时优先显示这家公司
                sp_comPany.SetSelection(1);
            // A stored default company that is in the list overrides the single-company choice.
            // ComName is set at once so the group query uses it.
            if (list_comname.IndexOf(defaultname) != -1)
            {
                sp_comPany.SetSelection(list_comname.IndexOf(defaultname));
                sp_comPany.PerformItemClick(null, list_comname.IndexOf(defaultname), 0);
                ErpEntity.ComName = defaultname;
            }

            // This handler also runs when the placeholder is chosen; ComName then holds the
            // placeholder text.
            sp_comPany.ItemSelected += (o, e) =>
            {
                var item = (Spinner)o;
                ErpEntity.ComName = item.GetItemAtPosition(e.Position).ToString();
                var sql = "select gid,groupname from mygroup where comname=@comname";
                var dt = new DataTable();
                // Query parameters are passed as "@name=value" strings.
                dt = BaseSql.ExecuteDataTable(sql, new[] { $"@comname={ErpEntity.ComName}" });
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<string> list_group = new List<string>();
                    list_group.Add("请选择用户组");
                    // Tracks the data-row index of the stored default group. For example, a
                    // default group on row 2 ends up at picker position 3, because the placeholder
                    // occupies position 0.
                    int ll_default_index = -1;
                    foreach (DataRow row in dt.Rows)
                    {
                        list_group.Add(row["groupname"]?.ToString());
                        if (defaultgroup == row["groupname"]?.ToString())
                        {
                            ll_default_index = dt.Rows.IndexOf(row);
                        }
                    }
                    sp_Group.Adapter = new SpinnerAdapter(this, list_group.ToArray());
                    if (ll_default_index != -1)
                    {
                        // The +1 skips the placeholder at picker position 0.
                        sp_Group.SetSelection(ll_default_index + 1);
                        sp_Group.PerformItemClick(null, ll_default_index + 1, 0);
                    }
                }
                else
                {
                    // When the company has no groups, only the placeholder remains.
                    sp_Group.Adapter = new SpinnerAdapter(this, new[] { "请选择用户组" });
                }
            };
            // Looks up the gid for the chosen company and group. When none is found, for example
            // when the placeholder is chosen, all users of the company are listed; otherwise only
            // users with that gid.
            sp_Group.ItemSelected += (o, e) =>
            {
                var item = (Spinner)o;
                var ls_groupName = item.GetItemAtPosition(e.Position).ToString();
                var sql_gid = "select gid from mygroup where comname=@comname and groupname=@groupname";
                var ls_gid = BaseSql.ExecuteScalar(sql_gid, new[] { $"@comname={ErpEntity.ComName}", $"@groupname={ls_groupName}" });
                var dt = new DataTable();
                if (string.IsNullOrEmpty(ls_gid))
                {
                    var sql = "select uid,username from myuser where comname=@comname";
                    dt = BaseSql.ExecuteDataTable(sql, new[] {
                        $"@comname={ErpEntity.ComName}"});
                }
                else
                {
                    var sql = "select uid,username from myuser where comname=@comname and gid=@gid";
                    dt = BaseSql.ExecuteDataTable(sql,
                        new[] { $"@comname={ErpEntity.ComName}", $"@gid={ls_gid}" });
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<string> list_username = new List<string>();
                    list_username.Add("请选择用户名");
                    // Uses the same default-selection pattern as the group picker, matching the
                    // stored user name and offsetting by one for the placeholder.
                    int ll_default_index = -1;
                    foreach (DataRow row in dt.Rows)
                    {
                        list_username.Add(row["username"]?.ToString());
                        if (defaultusername == row["username"]?.ToString())
                        {
                            ll_default_index = dt.Rows.IndexOf(row);
                        }
                    }
                    sp_userName.Adapter = new SpinnerAdapter(this, list_username.ToArray());
                    if (ll_default_index != -1)
                    {
                        sp_userName.SetSelection(ll_default_index + 1);
                        sp_userName.PerformItemClick(null, ll_default_index + 1, 0);
                    }
                }
                else
                {
                    sp_userName.Adapter = new SpinnerAdapter(this, new[] { "请选择用户名" });
                }
            };

            // Opens RegisterActivity with from=login and closes this screen.
            btn_register.Click += (o, e) =>
            {
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("from", "login");
                intent.PutExtras(bundle);
                intent.SetClass(this, typeof(RegisterActivity));
                StartActivity(intent);
                OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                Finish();
            };
            // Refresh removes the stored company list, the local mygroup and myuser rows, and the
            // default company, group, user and password, then restarts at StartPageActivity.
            // Server settings and logindate stay, but with the password empty AutoLogin returns
            // early.
            btn_refresh.Click += delegate
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("警告：");
                builder.SetMessage("刷新将清除所有登陆数据，可能需要一定时间，确定刷新吗？");
                builder.SetNegativeButton("确定", delegate
                {
                    MysysSet.of_DelMySysSet("comnamelist");
                    BaseSql.ExecuteNonQuery("delete from mygroup");
                    BaseSql.ExecuteNonQuery("delete from myuser");
                    MysysSet.of_SetMySysSet("default", "comname", "");
                    MysysSet.of_SetMySysSet("default", "group", "");
                    MysysSet.of_SetMySysSet("default", "username", "");
                    MysysSet.of_SetMySysSet("default", "password", "");
                    UIToast("已清除缓存,准备刷新");
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                    OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                    Finish();
                });
                builder.SetNeutralButton("取消", delegate { });
                UIBuilderShow(this, builder);
            };
            // The manual login path; see Btn_login_Click.
            btn_login.Click += Btn_login_Click;

            // Toggling the remember box hides the soft keyboard and the password clear icon.
            cb_RememberPassword.CheckedChange += (o, e) =>
            {
                InputMethodManager imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                if (imm != null)
                {
                    imm.HideSoftInputFromWindow(Window.DecorView.WindowToken, 0);
                }
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            };
            // The clear icon appears while the password is not empty, and each change starts a
            // thread that hides it two seconds later. For example, typing at 0 s and 1 s hides the
            // icon at 2 s, because the first thread fires first.
            et_passWord.AfterTextChanged += (o, e) => {
                if (e.Editable.ToString().Length > 0)
                {
                    UIVisibility(iv_pwdClear, ViewStates.Visible);
                    new Thread(new ThreadStart(() =>
                    {
                        Thread.Sleep(2000);
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    })).Start();
                }
                else
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
            };
            // Emptying the field triggers AfterTextChanged with empty text, which hides the icon.
            iv_pwdClear.Click += (o, e) => {
                et_passWord.Text = "";
            };

        }

        /// <summary>
        /// 登陆系统
        /// </summary>
        private void Btn_login_Click(object sender, EventArgs e)
        {
            // The keyboard and clear icon are hidden before the entries are checked.
            InputMethodManager imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
            if (imm != null)
            {
                imm.HideSoftInputFromWindow(Window.DecorView.WindowToken, 0);
            }
            UIVisibility(iv_pwdClear, ViewStates.Invisible);
            // Picker and password values are read on the UI thread before the worker starts, so
            // the worker uses these values.
            var ls_comname = sp_comPany.SelectedItem?.ToString();
            var ls_usergroup = sp_Group.SelectedItem?.ToString();
            var ls_username = sp_userName.SelectedItem?.ToString();
            var ls_userPass = et_passWord.Text;
            // Checks run in this order: company placeholder, user placeholder, empty password,
            // password shorter than three characters. The group is not checked. Each failure shows
            // a dialog and stops.
            if (ls_comname.StartsWith("请选择"))
            {
                ShowAlter(this, "请选择正确的公司", "提示：");
                return;
            }
            if (ls_username.StartsWith("请选择"))
            {
                ShowAlter(this, "请选择正确的用户名", "提示：");
                return;
            }
            if (ls_userPass == "")
            {
                ShowAlter(this, "请输入密码", "提示：");
                return;
            }
            // For example, "ab" has length 2 and is rejected with the "-1" message.
            if (ls_userPass.Length < 3)
            {
                ShowAlter(this, "密码不正确-1", "提示：");
                return;
            }
            PackageInfo pi = PackageManager.GetPackageInfo(PackageName, 0);
            menu.ShowMessage("正在登陆,请稍后...");
            // All network steps run on a worker thread. Each failure hides the progress message,
            // shows a dialog and returns, leaving the user on this screen.
            new Thread(new ThreadStart(() =>
            {
                if (!Tools.IsInternet())
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{"无法连接网络"}", "提示：");
                    return;
                }
                
                var ls_appid = "gardalin";
                var ls_padCode = "padbarcode";
                var ls_appEdition = pi.VersionName;
                var ls_clientVer = pi.VersionCode.ToString();
                // LoginResult is attached to DispStepHandle so that step hints raised by
                // ERPcommClient appear in the title bar. A new subscription is added on every
                // attempt.
                ERPcommClient.DispStepHandle += new DelegateDispStep(LoginResult);

                // Anything other than "OK" from of_initYW is shown as the failure text.
                var ls_serverResult = ERPcommClient.of_initYW(0);
                if (ls_serverResult != "OK")
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{ls_serverResult}", "提示：");
                    return;
                }
                // On success, Login_YW supplies ldt_Param, whose first row holds the update
                // details, and ldt_AppParam, whose rows hold the server entries.
                if (!ERPcommClient.Login_YW(ls_comname, ls_username, ls_userPass,
                    ls_appid, ls_padCode, ls_clientVer, out var ldt_Param, out var ldt_AppParam,
                    out var msg))
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{msg}", "提示：");
                    return;
                }
                // Selects the local database for this company and user and creates its system
                // parameter table, before the MysysSet writes below.
                SqliteHelper.UserDB = $"{ls_comname}/{ls_username}";
                MysysSet.CreateSysParamTable(SqliteHelper.dbConnection);
                // The first server row's ip value is split at its first colon: the part before
                // becomes the address and the part after becomes the port.
                var ls_Ip = ldt_AppParam.Rows[0]["ip"].ToString();
                int index = ls_Ip.IndexOf(":");
                var ls_port = GYstring.of_MidStr(ls_Ip, index + 1);
                ls_Ip = ls_Ip.of_LeftStr(index);
                var json = JsonHelper.DatatableToJson(ldt_AppParam);
                System.Console.WriteLine(json);
                // memo and ismust are added as columns of the updatefiles table, so the next
                // screen receives all update details in one JSON string.
                var ldt_updatefiles = gydatatable.of_GetDataTable(ldt_Param, 0, "updatefiles");
                var ls_Memo = gydatatable.of_GetData(ldt_Param, 0, "memo");
                var ls_isMust = gydatatable.of_GetData(ldt_Param, 0, "ismust");
                gydatatable.of_AddColumn(ldt_updatefiles, "memo", ls_Memo);
                gydatatable.of_AddColumn(ldt_updatefiles, "ismust", ls_isMust);
                var ldt_canexerun = new DataTable();
                var ldt_param = new DataTable();
                ldt_param = gydatatable.of_AddColumn(ldt_param, "memo", "");
                // Asks the server for the accounts the user may use. A failed request or an empty
                // canexerun table ends the login with a message.
                if (!ERPcommClient.Client_YW.SendTextAndWaitTable("T-getcanexerun", ldt_param, out ldt_canexerun, out json))
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{"获取套帐信息失败"}", "提示：");
                    return;
                }
                DataTable ldt_DbAccount = gydatatable.of_GetDataTable(ldt_canexerun, 0, "canexerun");
                if (ldt_DbAccount.of_DataTableRowcount() == 0)
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{"该用户没有套帐信息"}", "提示：");
                    return;
                }
                // With exactly one account and one server entry, the account login happens right
                // here. Otherwise AccountsActivity receives the server rows, the account rows and
                // the update files as JSON, so the user can choose.
                if (ldt_DbAccount.Rows.Count == 1 && ldt_AppParam.Rows.Count == 1)
                {
                    // The outer thread returns right after starting this one, so the shared
                    // transition and Finish at the end run only for the multi-account branch. This
                    // thread navigates through RunOnUiThread instead.
                    new Thread(new ThreadStart(() =>
                    {
                        var ls_DbAccount = ldt_DbAccount.Rows[0]["name"].ToString();
                        var ls_DbName = ldt_DbAccount.Rows[0]["dbname"].ToString();
                        gnv_app.ERPserverIpPort = ls_Ip;
                        gnv_app.DbAccount = ls_DbAccount;
                        gnv_app.DbName = ls_DbName;
                        menu.ShowMessage($"正在登陆套帐{ls_DbAccount},请稍后...");
                        // Login_ERP fills gnv_app.MyUser on success. On failure, nothing is saved
                        // and the screen stays open.
                        if (!ERPcommClient.Login_ERP(ls_Ip, ls_port, ls_DbAccount, out var msg_1, out gnv_app.MyUser))
                        {
                            menu.HideMessage();
                            ShowAlter(this, $"登陆套帐失败:{msg_1}", "提示：");
                            return;
                        }
                        // These settings are saved only after the account login succeeds, and they
                        // are exactly the values AutoLogin reads back. logindate uses the
                        // yyyy-MM-dd HH:mm:ss form, which DateTime.TryParse accepts.
                        MysysSet.of_SetMySysSet("default", "ServerIP", ls_Ip, "");
                        MysysSet.of_SetMySysSet("default", "ServerPort", ls_port, "");
                        MysysSet.of_SetMySysSet("default", "DbAccount", ls_DbAccount, "");
                        MysysSet.of_SetMySysSet("default", "DbName", ls_DbName, "");
                        MysysSet.of_SetMySysSet("default", "logindate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "");
                        MysysSet.of_SetMySysSet("default", "comname", ls_comname, "");
                        MysysSet.of_SetMySysSet("default", "group", ls_usergroup, "");
                        MysysSet.of_SetMySysSet("default", "username", ls_username, "");
                        // The password is stored only when the box is ticked. Otherwise it is
                        // cleared, which also keeps AutoLogin from running next time.
                        if (cb_RememberPassword.Checked)
                            MysysSet.of_SetMySysSet("default", "password", ls_userPass, "");
                        else
                            MysysSet.of_SetMySysSet("default", "password", "", "");
                        ErpEntity.ComName = ls_comname;
                        ErpEntity.UserName = ls_username;
                        ErpEntity.PassWord = ls_userPass;

                        ErpEntity.ErpName = ls_DbName;
                        // The app menu is loaded and barcode rules are synced before leaving.
                        AppMenu.GetMenu(Tools.IsApkInDebug(this));
                        //条码规则
                        BillUpdate.SyncGoodsNo(100);//同步条码规则，进入登录时已登陆服务器
                        // Copies the company name and mobile title from the server's mysysset into
                        // local settings. companyname is written only when a row exists, while
                        // mobiletitle is always written.
                        DataTable ldtConfigs = Tools.ExecServerSql("select itemvalue from mysysset where itemtype='company' and itemname='companyname'");
                        if (ldtConfigs != null && ldtConfigs.Rows.Count > 0)
                        {
                            //进首页
                            MysysSet.of_SetMySysSet("company", "companyname", ldtConfigs.Rows[0]["itemvalue"]?.ToString());
                        }
                        var ls_logo = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='company' and itemname='mobiletitle'");
                        MysysSet.of_SetMySysSet("company", "mobiletitle", ls_logo);

                        // Starting the next activity is posted to the UI thread.
                        RunOnUiThread(() =>
                        {
                            Intent intent = new Intent();
                            Bundle bundle = new Bundle();
                            bundle.PutString("UpFiles", Json.DataTableToJson(ldt_updatefiles));
                            intent.PutExtras(bundle);
                            intent.SetClass(this, typeof(MainActivity));
                            StartActivity(intent);
                            OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_right_out);
                            Finish();
                        });
                    })).Start();
                    return;
                }
                else
                {
                    // The multi-account branch saves only company, group, user and password.
                    // Server, account and logindate are not written on this path.
                    MysysSet.of_SetMySysSet("default", "comname", ls_comname, "");
                    MysysSet.of_SetMySysSet("default", "group", ls_usergroup, "");
                    MysysSet.of_SetMySysSet("default", "username", ls_username, "");
                    if (cb_RememberPassword.Checked)
                        MysysSet.of_SetMySysSet("default", "password", ls_userPass, "");
                    else
                        MysysSet.of_SetMySysSet("default", "password", "", "");
                    ErpEntity.ComName = ls_comname;
                    ErpEntity.UserName = ls_username;
                    ErpEntity.PassWord = ls_userPass;
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("Server", Json.DataTableToJson(ldt_AppParam));
                    bundle.PutString("Account", Json.DataTableToJson(ldt_DbAccount));
                    bundle.PutString("UpFiles", Json.DataTableToJson(ldt_updatefiles));
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(AccountsActivity));
                    StartActivity(intent);
                }
                // Only the multi-account branch reaches these lines; the single-account branch
                // returns earlier.
                OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                Finish();
            })).Start();
        }

        /// <summary>
        /// Logs in without user input from the settings saved by the last single-account login. It
        /// gives up when the stored password or login date is empty, the date cannot be parsed, or
        /// more than seven days have passed.
        /// </summary>
        private void AutoLogin()
        {
            var ls_logindate = MysysSet.of_GetMySysSet("default", "logindate");
            var ls_password = MysysSet.of_GetMySysSet("default", "password");
            if (string.IsNullOrEmpty(ls_password)) //上次密码不为空
                return;
            if (string.IsNullOrEmpty(ls_logindate)) //登陆日期不为空
                return;
            var b = DateTime.TryParse(ls_logindate, out var logindate);
            if (!b)
                return;
            // Worked example: a last login on day 1 at 09:00 stays valid until day 8 at 09:00. An
            // attempt on day 8 at 10:00 finds day 8 at 09:00 earlier than now and returns.
            if (logindate.AddDays(7) < DateTime.Now) //七天以内才能直接登录
                return;
            PackageInfo pi = PackageManager.GetPackageInfo(PackageName, 0);

            // Every value comes from stored defaults; nothing is read from the pickers.
            var ls_comname = MysysSet.of_GetMySysSet("default", "comname");
            var ls_usergroup = MysysSet.of_GetMySysSet("default", "group");
            var ls_username = MysysSet.of_GetMySysSet("default", "username");
            var ls_userPass = MysysSet.of_GetMySysSet("default", "password");
            var ls_Ip = MysysSet.of_GetMySysSet("default", "ServerIP");
            var ls_port = MysysSet.of_GetMySysSet("default", "ServerPort");
            var ls_DbAccount = MysysSet.of_GetMySysSet("default", "DbAccount");
            var ls_DbName = MysysSet.of_GetMySysSet("default", "DbName");
            // Runs on a worker thread. Each failure shows a dialog and leaves the login screen
            // usable for a manual attempt.
            new Thread(new ThreadStart(() =>
            {
                if (!Tools.IsInternet())
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{"无法连接网络"}", "提示：");
                    return;
                }
                menu.ShowMessage($"正在自动登陆{ls_comname},请稍后...");

                var ls_appid = "gardalin";
                var ls_padCode = "padbarcode";
                var ls_appEdition = pi.VersionName;
                var ls_clientVer = pi.VersionCode.ToString();
                ERPcommClient.DispStepHandle += new DelegateDispStep(LoginResult);

                var ls_serverResult = ERPcommClient.of_initYW(0);
                if (ls_serverResult != "OK")
                {
                    menu.HideMessage();
                    ShowAlter(this, $"登陆失败:{ls_serverResult}", "提示：");
                    return;
                }
                if (ERPcommClient.Login_YW(ls_comname, ls_username, ls_userPass,
                    ls_appid, ls_padCode, ls_clientVer, out var ldt_Param, out var ldt_AppParam,
                    out var msg))
                {
                    // Mirrors the manual path: selects the per-user local database, creates its
                    // parameter table, and fills ErpEntity. ErpName comes from the stored DbName.
                    SqliteHelper.UserDB = $"{ls_comname}/{ls_username}";
                    MysysSet.CreateSysParamTable(SqliteHelper.dbConnection);
                    ErpEntity.ComName = ls_comname;
                    ErpEntity.UserName = ls_username;
                    ErpEntity.PassWord = ls_userPass;

                    ErpEntity.ErpName = ls_DbName;

                    // Merges memo and ismust into the update files table, the same way the manual
                    // path does.
                    var ldt_UpFiles = gydatatable.of_GetDataTable(ldt_Param, 0, "updatefiles");
                    var ls_Memo = gydatatable.of_GetData(ldt_Param, 0, "memo");
                    var ls_isMust = gydatatable.of_GetData(ldt_Param, 0, "ismust");
                    gydatatable.of_AddColumn(ldt_UpFiles, "memo", ls_Memo);
                    gydatatable.of_AddColumn(ldt_UpFiles, "ismust", ls_isMust);
                    // Pauses 300 ms before the account login.
                    Thread.Sleep(300);

                    gnv_app.ERPserverIpPort = ls_Ip;
                    gnv_app.DbAccount = ls_DbAccount;
                    gnv_app.DbName = ls_DbName;
                    menu.ShowMessage($"正在登陆套帐{ls_DbAccount},请稍后...");
                    // The account login uses the stored address, port and account name. On
                    // failure, a dialog is shown and the activity stays open.
                    if (!ERPcommClient.Login_ERP(ls_Ip, ls_port, ls_DbAccount, out var msg_1, out gnv_app.MyUser))
                    {
                        menu.HideMessage();
                        ShowAlter(this, $"登陆套帐失败:{msg_1}", "提示：");
                        return;
                    }
                    // The company name is copied only when the server returns a row, while the
                    // mobile title is always written.
                    DataTable ldtConfigs = Tools.ExecServerSql("select itemvalue from mysysset where itemtype='company' and itemname='companyname'");
                    if (ldtConfigs != null && ldtConfigs.Rows.Count > 0)
                    {
                        //进首页Title
                        MysysSet.of_SetMySysSet("company", "companyname", ldtConfigs.Rows[0]["itemvalue"]?.ToString());
                    }
                    var ls_logo = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='company' and itemname='mobiletitle'");
                    MysysSet.of_SetMySysSet("company", "mobiletitle", ls_logo);

                    AppMenu.GetMenu(Tools.IsApkInDebug(this));
                    //条码规则
                    BillUpdate.SyncGoodsNo(100);//同步条码规则，进入登录时已登陆服务器

                    // Unlike the manual single-account path, the next activity is started and
                    // Finish is called directly on this worker thread rather than through
                    // RunOnUiThread.
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("UpFiles", Json.DataTableToJson(ldt_UpFiles));
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(MainActivity));
                    StartActivity(intent);
                    OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_right_out);
                    Finish();
                    return;
                }
                // Reached only when Login_YW fails; its message is shown.
                ShowAlter(this, $"登陆失败:{msg}", "提示：");
            })).Start();
        }

        /// <summary>
        /// Step callback registered on DispStepHandle. It shows each hint in the title bar and
        /// returns "OK" to the caller.
        /// </summary>
        public string LoginResult(string as_Hint)
        {
            menu.ShowMessage($"{as_Hint}");
            return "OK";
        }

        /// <summary>
        /// 清除应用数据
        /// </summary>
        private void ClearApp()
        {
            new Thread(new ThreadStart(() =>
            {
                menu.ShowMessage("准备重置数据");
                var ls_comname = ErpEntity.ComName;
                var ls_username = ErpEntity.UserName;
                var ls_MEID = Tools.GetMEID(this);
                if (string.IsNullOrEmpty(ls_comname))
                {
                    ls_comname = MysysSet.of_GetMySysSet("default", "comname");
                }
                if (string.IsNullOrEmpty(ls_username))
                {
                    ls_username = MysysSet.of_GetMySysSet("default", "username");
                }
                // The nested log folder is deleted before its parent folder.
                Tools.DeleteFolder(SqliteHelper.dbDir);
                Tools.DeleteFolder("/sdcard/erp/stor/log/Log/");
                Tools.DeleteFolder("/sdcard/erp/stor/log/");
                Tools.DeleteFolder("/sdcard/erp/stor/down/");
                Thread.Sleep(2000);
                menu.HideMessage();
                UIToast("已重置,正在重启应用");
                RunOnUiThread(() =>
                {
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                    OverridePendingTransition(Resource.Animation.slide_left_in, Resource.Animation.slide_left_out);
                    Finish();
                });
            })).Start();
        }
    }
}
