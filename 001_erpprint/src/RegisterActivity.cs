/*
 * Shows a registration form for a company code, company name, phone number and user name, and
 * sends it to the server once it passes checks. OnCreate wires every handler as a closure over the
 * local views. The submit handler checks the fields, refuses a repeat within 300 seconds of a
 * stored registration time, then posts from a background thread to each configured domain in turn.
 * The "from" intent extra, kept in ls_from, picks the menu label and whether leaving goes to the
 * login screen or the start page.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace erp.print
{
    /// <summary>
    /// The listed configuration changes are handled by the activity itself, so rotating the screen
    /// or changing the keyboard does not recreate it, and the typed text and closure-held views
    /// survive.
    /// </summary>
    [Activity(Label = "注册页", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class RegisterActivity : BaseActivity
    {
        /// <summary>
        /// This is an empty string when the intent had no "from" extra. Any non-empty value means
        /// the screen was opened with an origin, which switches the menu to a back action and sends
        /// navigation to LoginActivity.
        /// </summary>
        String ls_from;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // RequestWindowFeature has to run before SetContentView, because Android rejects
            // window feature requests once content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.Register);
            // 设置界面文件
            var et_comname = FindViewById<EditText>(Resource.Id.et_comname);
            var et_company = FindViewById<EditText>(Resource.Id.et_company);
            var et_phone = FindViewById<EditText>(Resource.Id.et_phone);
            var et_username = FindViewById<EditText>(Resource.Id.et_username);
            var iv_comnameclear = FindViewById<ImageView>(Resource.Id.iv_comnameclear);
            var iv_companyclear = FindViewById<ImageView>(Resource.Id.iv_companyclear);
            var iv_phoneclear = FindViewById<ImageView>(Resource.Id.iv_phoneclear);
            var iv_usernameclear = FindViewById<ImageView>(Resource.Id.iv_usernameclear);
            var btn_refresh = FindViewById<Button>(Resource.Id.btn_refresh);

            var txt_version = FindViewById<TextView>(Resource.Id.txt_version);
            var appname = Resources.GetText(Resource.String.appname);
            var appdep = Resources.GetText(Resource.String.appdepartment);
            var appurl = Resources.GetText(Resource.String.appurl);
            PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
            string version = info.VersionName;
            // The footer text stacks app name, department, URL, package version name and device ID
            // on separate lines.
            txt_version.Text = $"{appname}\n{appdep}\n{appurl}\nVersion{version} 设备ID:{Tools.DeviceID}";

            // A missing extra is turned into "" so every later check can treat "no origin" with
            // String.IsNullOrEmpty.
            ls_from = Intent.GetStringExtra("from") == null ? "" : Intent.GetStringExtra("from");
            // 事件
            //设置监听  
            et_comname.AfterTextChanged += (o, e) =>
            {
                //监听文本框内容改变事件,当文本框输入内容则显示删除按钮
                if (e.Editable.ToString().Length > 0)
                {
                    // Each edit that leaves text shows the clear icon and starts its own thread.
                    // That thread sleeps two seconds, then hides the icon through RunOnUiThread,
                    // because views may only be changed on the UI thread.
                    UIVisibility(iv_comnameclear, ViewStates.Visible);
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.Sleep(2000);
                        RunOnUiThread(() =>
                        {
                            UIVisibility(iv_comnameclear, ViewStates.Gone);
                        });
                    }).Start();
                }
                else
                {
                    // When the field becomes empty, the icon is hidden at once with Gone, so it
                    // takes no layout space.
                    UIVisibility(iv_comnameclear, ViewStates.Gone);
                }
            };
            //设置监听  
            et_company.AfterTextChanged += (o, e) =>
            {
                //监听文本框内容改变事件,当文本框输入内容则显示删除按钮
                if (e.Editable.ToString().Length > 0)
                {
                    // This is the same show-then-hide pattern as the company code field, applied
                    // to the company name clear icon.
                    UIVisibility(iv_companyclear, ViewStates.Visible);
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.Sleep(2000);
                        RunOnUiThread(() =>
                        {
                            UIVisibility(iv_companyclear, ViewStates.Gone);
                        });
                    }).Start();
                }
                else
                {
                    UIVisibility(iv_companyclear, ViewStates.Gone);
                }
            };
            //设置监听  
            et_phone.AfterTextChanged += (o, e) =>
            {
                //监听文本框内容改变事件,当文本框输入内容则显示删除按钮
                if (e.Editable.ToString().Length > 0)
                {
                    // This is the same show-then-hide pattern, applied to the phone clear icon.
                    UIVisibility(iv_phoneclear, ViewStates.Visible);
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.Sleep(2000);
                        RunOnUiThread(() =>
                        {
                            UIVisibility(iv_phoneclear, ViewStates.Gone);
                        });
                    }).Start();
                }
                else
                {
                    UIVisibility(iv_phoneclear, ViewStates.Gone);
                }
            };
            //设置监听  
            et_username.AfterTextChanged += (o, e) =>
            {
                //监听文本框内容改变事件,当文本框输入内容则显示删除按钮
                if (e.Editable.ToString().Length > 0)
                {
                    // This is the same show-then-hide pattern, applied to the user name clear
                    // icon.
                    UIVisibility(iv_usernameclear, ViewStates.Visible);
                    new System.Threading.Thread(() =>
                    {
                        System.Threading.Thread.Sleep(2000);
                        RunOnUiThread(() =>
                        {
                            UIVisibility(iv_usernameclear, ViewStates.Gone);
                        });
                    }).Start();
                }
                else
                {
                    UIVisibility(iv_usernameclear, ViewStates.Gone);
                }
            };

            // Setting Text to "" fires AfterTextChanged with empty text, so the field's else
            // branch also hides this icon.
            iv_comnameclear.Click += delegate
            {
                et_comname.Text = "";//清空输入框中的内容
            };
            iv_companyclear.Click += delegate
            {
                et_company.Text = "";//清空输入框中的内容
            };
            iv_phoneclear.Click += delegate
            {
                et_phone.Text = "";//清空输入框中的内容
            };
            iv_usernameclear.Click += delegate
            {
                et_username.Text = "";//清空输入框中的内容
            };

            //失去焦点 按钮隐藏
            et_comname.FocusChange += (o, e) =>
            {
                // On losing focus the icon uses Invisible rather than Gone, so it keeps its space
                // and the row layout does not shift.
                if (!e.HasFocus)
                {
                    UIVisibility(iv_comnameclear, ViewStates.Invisible);
                }
            };
            //失去焦点 按钮隐藏
            et_company.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_companyclear, ViewStates.Invisible);
                }
            };
            //失去焦点 按钮隐藏
            et_phone.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_phoneclear, ViewStates.Invisible);
                }
            };
            //失去焦点 按钮隐藏
            et_username.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_usernameclear, ViewStates.Invisible);
                }
            };

            // The single menu entry is the exit label when there is no origin, and the back label
            // when one was passed.
            String[] button = new String[] { "退出" };//添加菜单
            if (!String.IsNullOrEmpty(ls_from))
            {
                button = new String[] { "返回" };
            }
            var menu = new TitleBar(this,"注册页", button);//初始化菜单
            // With no origin the menu entry exits the app through Tools.EXIT. Otherwise it opens
            // LoginActivity and finishes this screen.
            menu.Menu1_Click += (o, e) =>
            {
                if (String.IsNullOrEmpty(ls_from))
                {
                    Tools.EXIT(this);
                }
                else
                {
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                    Finish();
                }
            };
            // The title bar back action goes to the start page or the login screen depending on
            // ls_from, and finishes this activity in both cases.
            menu.Back_Click += (o, e) =>
            {
                if (String.IsNullOrEmpty(ls_from))
                {
                    StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                }
                Finish();
            };
            //刷新按钮
            btn_refresh.Click += (a,b) =>
            {
                // The soft keyboard is hidden using the decor view's window token before any
                // validation alert can appear.
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
                if (inputManager != null)
                    inputManager.HideSoftInputFromWindow(Window.DecorView.WindowToken, HideSoftInputFlags.None);

                string comname = et_comname.Text;
                string company = et_company.Text;
                string phone = et_phone.Text;
                string username = et_username.Text;
                // Checks run in a fixed order: emptiness of all four fields, then a length of 2 to
                // 30 for code, name and user name, then the phone. The first failure alerts and
                // returns, so only one message shows. For example, a company code "A" passes the
                // empty check but fails the length check.
                if (comname == "")
                {
                    ShowAlter(this, "公司代码不能为空", "提示：");
                    return;
                }
                if (company == "")
                {
                    ShowAlter(this, "公司名称不能为空", "提示：");
                    return;
                }
                if (phone == "")
                {
                    ShowAlter(this, "手机号不能为空", "提示：");
                    return;
                }
                if (username == "")
                {
                    ShowAlter(this, "用户名不能为空", "提示：");
                    return;
                }
                if (comname.Length < 2 || comname.Length > 30)
                {
                    ShowAlter(this, "公司代码长度不正确", "提示：");
                    return;
                }
                if (company.Length < 2 || company.Length > 30)
                {
                    ShowAlter(this, "公司名称长度不正确", "提示：");
                    return;
                }
                if (username.Length < 2 || username.Length > 30)
                {
                    ShowAlter(this, "用户名长度不正确", "提示：");
                    return;
                }
                double tmp;
                // The phone must be exactly 11 characters and parse as a Double. For example,
                // "12345678901" passes, while a 10-digit value fails the length test.
                if (phone.Length != 11 || !(Double.TryParse(phone, out tmp)))
                {
                    ShowAlter(this, "手机号不正确", "提示：");
                    return;
                }
                // This value holds the local time of the last successful registration. If it
                // parses and is less than 300 seconds old, the submit is refused. For example, a
                // value stored at 10:00:00 blocks at 10:03:00 (180 s) and allows at 10:05:01 (301
                // s). An empty or unparseable value never blocks.
                string registerdate = baseclass.MysysSet.of_GetMySysSet("registerdate", "date");
                DateTime tmpDate;
                if (!String.IsNullOrEmpty(registerdate))
                {
                    if (DateTime.TryParse(registerdate, out tmpDate))
                    {
                        if ((DateTime.Now - tmpDate).TotalSeconds < 300)
                        {
                            ShowAlter(this, "你已经提交过注册信息,请等待管理员审核或通知管理员!", "提示：");
                            return;
                        }
                    }
                }
                //提交注册信息
                new System.Threading.Thread(() =>
                {
                    var driverNo = Tools.DeviceID;
                    var datetime = string.Empty;
                    menu.ShowMessage("正在提交注册信息,请稍后...");
                    //获取服务器数据
                    datetime = Tools.HttpGet($"{Tools.appDomain[0]}login4/of_get.ashx?{"action=getdate"}");
                    if (datetime.StartsWith("OK"))
                    {
                        datetime = datetime.Substring(2);
                    }
                    else
                    {
                        datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    // "(pda)" is appended to the user name before encoding, so the server
                    // receives, for example, "Li(pda)".
                    username = username + "(pda)";
                    var postStr = "action=driver&driverno={0}&date={1}&comname={2}&myname={3}&mobile={4}&company={5}";
                    // Company code, user name, phone and company name are passed through
                    // Tools.UrlEncode; device ID and date go into the form body as they are.
                    postStr = string.Format(postStr, driverNo, datetime, Tools.UrlEncode(comname), Tools.UrlEncode(username), Tools.UrlEncode(phone), Tools.UrlEncode(company));
                    string str = string.Empty;
                    // Domains are tried in list order, stopping at the first reply that is
                    // non-empty and does not begin with "-1". For example, if the first returns
                    // "-1…" and the second "OK", the loop stops at the second. If none qualifies,
                    // str keeps the last reply.
                    foreach (var domain in Tools.appDomain)
                    {
                        str = Tools.HttpPost($"{domain}login4/of_get.ashx", postStr);
                        if (!string.IsNullOrEmpty(str) && str.IndexOf("-1") != 0)
                        {
                            break;
                        }
                    }
                    menu.HideMessage();
                    if (string.IsNullOrEmpty(str))
                    {
                        ShowAlter(this, "服务器返回了错误信息,注册失败", "提示：");
                        return;
                    }
                    // Success is decided only by the first two characters being "OK".
                    if (str.Substring(0, 2) == "OK")
                    {
                        // The button is disabled and the fields cleared on the UI thread. Clearing
                        // also fires the text handlers, which hide the clear icons.
                        RunOnUiThread(() =>
                        {
                            btn_refresh.Enabled = false;
                            et_comname.Text = "";
                            et_company.Text = "";
                            et_phone.Text = "";
                            et_username.Text = ""; //清空输入框中的内容
                        });
                        // Storing the local submit time here is what arms the 300-second repeat
                        // check above.
                        baseclass.MysysSet.of_SetMySysSet("registerdate", "date",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),"");
                        ShowAlter(this, "注册成功,请等待管理员审核或通知管理员审核!", "提示：");
                    }
                    else
                    {
                        // Any other reply is shown to the user with the server's own text in front
                        // of the failure notice.
                        ShowAlter(this, $"{str},注册失败!", "提示：");
                    }
                }).Start();
            };
        }

        //响应返回键
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // On the back key, logindate is written under the "default" section as 30 days before
            // now. The screen then navigates the same way as the title bar back action.
            if (keyCode == Keycode.Back)
            {
                // 退出保存
                String ss = "default";
                // 记录标志
                baseclass.MysysSet.of_SetMySysSet(ss, "logindate", DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss"), "");
                if (String.IsNullOrEmpty(ls_from))
                {
                    StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                }
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Back-key handling happens here instead of being passed on to base dispatch.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                // Up events and auto-repeats are consumed and ignored, so the setting write and
                // navigation happen once per press.
                if (e.Action != KeyEventActions.Down || e.RepeatCount > 0)
                {
                    return true;
                }
                // 退出保存
                String ss = "default";
                // 记录标志
                baseclass.MysysSet.of_SetMySysSet(ss, "logindate", DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss"), "");
                if (String.IsNullOrEmpty(ls_from))
                {
                    StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                }
                Finish();
                // Returning true marks the back key as handled. All other keys go to
                // base.DispatchKeyEvent.
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
