/*
 * Implements an Android registration screen that checks a phone number, user name and a
 * twice-typed password on the device, then sends a register request over HTTP GET on a worker
 * thread and reports the reply. In OnCreate the "from" intent extra is stored in ls_from, and the
 * title-bar handlers and the Back-key handlers all read it to pick where to go next. When it is
 * empty they go to StartPageActivity, or the menu item exits the app. Otherwise they return to
 * LoginActivity. Both Back-key paths also rewrite the stored "logindate" setting before they
 * navigate.
 */
using System;

using Newtonsoft.Json.Linq;
using System.Linq;


using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Text;

namespace erp.print
{
    //账户
    [Activity(Label = "注册页", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation)]
    public class RegisterMobileActivity : BaseActivity
    {
        /// <summary>
        /// Empty string rather than null when the caller sent no "from" extra, so every later check
        /// can use string.IsNullOrEmpty alone.
        /// </summary>
        string ls_from;

        protected override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.RegisterMobile);

            var et_phone = (EditText)FindViewById(Resource.Id.et_phone);
            var et_username = (EditText)FindViewById(Resource.Id.et_username);
            var et_password = (EditText)FindViewById(Resource.Id.et_password);
            var et_passwordagain = (EditText)FindViewById(Resource.Id.et_passwordagain);

            var btn_refresh = (Button)FindViewById(Resource.Id.button1);
            TextView txt_msg = FindViewById<TextView>(Resource.Id.txt_username);

            // The footer shows the three resource strings on separate lines, followed by the
            // package version name and Tools.DeviceID.
            string[] str = { this.Resources.GetText(Resource.String.general_copyright), this.Resources.GetText(Resource.String.general_showWXPAY), this.Resources.GetText(Resource.String.general_inc) };
            PackageInfo pInfo = this.PackageManager.GetPackageInfo(this.PackageName, 0);
            String version = pInfo.VersionName;
            txt_msg.Text = string.Format("{0}\n{1}\n{2}\nVersion{3} 设备ID:{4}", str[0], str[1], str[2], version, Tools.DeviceID);

            //从StartPageActivity页跳转过来
            ls_from = Intent.GetStringExtra("from") == null ? "" : Intent.GetStringExtra("from");
            // The single menu entry is labelled for exiting when there is no caller and for going
            // back when there is one, which matches what Menu1_Click does below.
            string[] menus = { "退出" };
            if (!string.IsNullOrEmpty(ls_from))
            {
                menus = new string[] { "返回" };
            }
            //菜单栏
            var menu = new TitleBar(this, "注册页", menus);
            menu.Menu1_Click += (o, e) =>
            {
                if (string.IsNullOrEmpty(ls_from))
                {
                    Tools.EXIT(this);
                }
                else
                {
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                    Finish();
                }
            };
            // Unlike Menu1_Click, this handler never exits the app. It always starts one of the
            // two activities and then finishes this one.
            menu.Back_Click += (o, e) =>
            {
                if (string.IsNullOrEmpty(ls_from))
                {
                    StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    StartActivity(new Intent(this, typeof(LoginActivity)));

                }
                Finish();
            };


            et_phone.RequestFocus();
            // Every input and the submit button get their own FocusChange instance tied to this
            // activity.
            et_password.OnFocusChangeListener = new FocusChange(this);
            et_passwordagain.OnFocusChangeListener = new FocusChange(this);
            et_phone.OnFocusChangeListener = new FocusChange(this);
            et_username.OnFocusChangeListener = new FocusChange(this);
            btn_refresh.OnFocusChangeListener = new FocusChange(this);
            btn_refresh.Click += (b, e) =>
            {
                // The soft keyboard is hidden before any check runs, so a validation alert is not
                // covered by it.
                InputMethodManager currentInputMethodManager = this.GetSystemService(Android.Content.Context.InputMethodService) as InputMethodManager;
                if (currentInputMethodManager != null)
                {
                    currentInputMethodManager.HideSoftInputFromWindow(this.Window.DecorView.WindowToken, HideSoftInputFlags.None);
                }

                string ls_username;
                string ls_pass;
                string ls_passagain;
                string ls_phone;

                ls_phone = et_phone.Text;
                ls_username = et_username.Text;
                ls_pass = et_password.Text;
                ls_passagain = et_passwordagain.Text;

                // The checks run in this order, and the first one that fails shows an alert and
                // returns without sending anything. For example, "aaaaaa" passes the length and
                // match checks, but Distinct yields one character, so it is rejected as too
                // simple.
                if (ls_phone == "")
                {
                    BaseActivity.ShowAlter(this, "手机号不能为空", "提示：");
                    return;
                }
                if (ls_username == "")
                {
                    BaseActivity.ShowAlter(this, "用户名不能为空", "提示：");
                    return;
                }
                if (ls_pass.Length < 6)
                {
                    BaseActivity.ShowAlter(this, "密码至少6位", "提示：");
                    return;
                }
                if (ls_pass != ls_passagain)
                {
                    BaseActivity.ShowAlter(this, "两次密码不一致", "提示：");
                    return;
                }
                if (ls_pass.Distinct().Count() == 1)
                {
                    BaseActivity.ShowAlter(this, "密码过于简单", "提示：");
                    return;
                }
                if (ls_pass == "123456")
                {
                    BaseActivity.ShowAlter(this, "密码过于简单", "提示：");
                    return;
                }
                // The accepted user name length is 2 to 30 UTF-16 characters inclusive.
                if (ls_username.Length < 2 || ls_username.Length > 30)
                {
                    BaseActivity.ShowAlter(this, "用户名长度不正确,必须大于两个字符小于20个字符", "提示：");
                    return;
                }
                double ldo_num;
                // The phone number must be exactly 11 characters and parse as a double.
                // "13800000000" passes, while "1380000000a" fails the parse.
                if (ls_phone.Length != 11 || !double.TryParse(ls_phone, out ldo_num))
                {
                    BaseActivity.ShowAlter(this, "手机号不正确", "提示：");
                    return;
                }

                // The request runs off the UI thread because Tools.HttpGet blocks until the server
                // replies.
                System.Threading.Thread mythread = new System.Threading.Thread(() =>
                {
                    string ls_driverno = Tools.DeviceID;
                    menu.ShowMessage("正在提交注册信息,请稍后...");

                    // The Ticks value differs on each call, and user name, phone and password are
                    // URL-encoded so characters such as '&' or '=' cannot break the query string.
                    string ls_cmd = string.Format("action=register&driverno={0}&date={1}&comname={2}&username={3}&mobile={4}&pass={5}"
                            , ls_driverno, DateTime.Now.Ticks, "test2022", Tools.UrlEncode(ls_username), Tools.UrlEncode(ls_phone), Tools.UrlEncode(ls_pass));
                    string ls_result = string.Empty;
                    //测试
                    ls_result = Tools.HttpGet("http://register.example/push/appregister?" + ls_cmd);
                    menu.HideMessage();
                    // A null or empty reply is treated as a failed registration.
                    if (string.IsNullOrEmpty(ls_result))
                    {
                        BaseActivity.ShowAlter(this, "服务器返回了错误信息,注册失败", "提示：");
                        return;
                    }
                    // Any reply whose first two characters are "OK" counts as success. Any other
                    // reply is shown to the user with a failure suffix appended.
                    if (ls_result.Substring(0, 2) == "OK")
                    {

                        // View changes are posted to the UI thread. The button stays disabled
                        // after success so the same registration cannot be submitted again from
                        // this screen.
                        RunOnUiThread(() =>
                        {
                            ///还原输入框
                            btn_refresh.Enabled = false;
                            et_password.Text = "";
                            et_passwordagain.Text = "";
                            et_phone.Text = "";
                            et_username.Text = "";
                        });
                        BaseActivity.ShowAlter(this, "注册成功,即将跳转至登录页!", "提示：");
                        // After success the app moves to StartPageActivity. This activity is not
                        // finished here.
                        StartActivity(new Intent(this, typeof(StartPageActivity)));
                    }
                    else BaseActivity.ShowAlter(this, ls_result + ",注册失败!", "提示：");
                });
                mythread.Start();
            };

        }



        /// <summary>
        /// The Back-key branch repeats the work of DispatchKeyEvent. The first Back press is
        /// consumed there, so this branch runs only for Back events handed on to the base
        /// dispatcher, such as repeats.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // "logindate" in the "default" group is saved as the current time minus 30 days,
                // formatted as "yyyy-MM-dd HH:mm:ss".
                string ls_cs = "default";
                string ls_id = "logindate";
                System.DateTime date = System.DateTime.Now;
                date = date.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(ls_cs, ls_id, date.ToString("yyyy-MM-dd HH:mm:ss"), "");
                if (string.IsNullOrEmpty(ls_from))
                {
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    this.StartActivity(new Intent(this, typeof(LoginActivity)));

                }
                Finish();
            }
            // The base handler is still called after Finish, so the framework's default Back
            // handling also runs.
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Only the first Back down event with no repeats is handled here. Key-up events and
            // repeats go to the base dispatcher.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down && e.RepeatCount == 0)
            {
                string ls_cs = "default";
                string ls_id = "logindate";
                System.DateTime date = System.DateTime.Now;
                date = date.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(ls_cs, ls_id, date.ToString("yyyy-MM-dd HH:mm:ss"), "");
                if (string.IsNullOrEmpty(ls_from))
                {
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    this.StartActivity(new Intent(this, typeof(LoginActivity)));

                }
                Finish();
                // Returning true marks the event as handled, so the base dispatcher and OnKeyDown
                // do not also process this press.
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
