/*
 * Runs the registration screen: it collects company code, company name, phone and user name,
 * checks them, and posts them to the login servers on a background thread. A second button fetches
 * a test account from a push service and shows its credentials. The "from" extra, kept in ls_from,
 * decides where exit and back lead: to the start page when absent, to LoginActivity when present.
 * Every field shows a clear icon while its text is non-empty. A locally stored "registerdate"
 * limits repeat submissions to one per 300 seconds.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json.Linq;

namespace erp.print
{
    [Activity(Label = "注册页", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class RegisterActivity : BaseActivity
    {
        /// <summary>
        /// Empty when the activity was opened without a "from" extra. It controls the title-bar
        /// labels and the back targets.
        /// </summary>
        string ls_from;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.registeractivity);
            EditText et_comname = (EditText)FindViewById(Resource.Id.et_comname);
            EditText et_company = (EditText)FindViewById(Resource.Id.et_company);
            EditText et_phone = (EditText)FindViewById(Resource.Id.et_phone);
            EditText et_username = (EditText)FindViewById(Resource.Id.et_username);

            ImageView iv_comnameclear = (ImageView)FindViewById(Resource.Id.iv_comnameclear);
            ImageView iv_companyclear = (ImageView)FindViewById(Resource.Id.iv_companyclear);
            ImageView iv_phoneclear = (ImageView)FindViewById(Resource.Id.iv_phoneclear);
            ImageView iv_usernameclear = (ImageView)FindViewById(Resource.Id.iv_usernameclear);
            Button btn_refresh = (Button)FindViewById(Resource.Id.btn_refresh);
            Button btn_register = (Button)FindViewById(Resource.Id.btn_register);
            var textview = FindViewById<TextView>(Resource.Id.textView1);
            string s_textview = (string)Resources.GetText(Resource.String.str_tips);
            string s_textview1 = (string)Resources.GetText(Resource.String.str_tips1);
            string s_textview2 = (string)Resources.GetText(Resource.String.str_tips2);

            var pi = PackageManager.GetPackageInfo(PackageName, 0);
            var sever_versionCode = pi.VersionName;
            // The tips text ends with the app version name and the device ID, so a user can quote
            // them to an administrator.
            textview.Text = $"{s_textview}\n{s_textview1}\n{s_textview2}\nVersion{sever_versionCode} 设备ID:{Tools.DeviceID}";

            // Reads the extra once more for its value, so a missing extra becomes "".
            ls_from = Intent.GetStringExtra("from") == null ? "" : Intent.GetStringExtra("from");


            // Typing shows the clear icon, and a background thread hides it again after about 2
            // seconds via the UI thread. Each change starts its own timer thread, and an earlier
            // timer can hide the icon while the user is still typing.
            et_comname.AfterTextChanged += (o, e) =>
            {
                if (e.Editable.ToString().Length > 0)
                {
                    UIVisibility(iv_comnameclear, ViewStates.Visible);

                    Thread thread = new Thread(() =>
                    {
                        Thread.Sleep(2000);
                        this.RunOnUiThread(() =>
                        {
                            UIVisibility(iv_comnameclear, ViewStates.Gone);
                        });
                    }
                    );
                    thread.Start();
                }
                else
                {
                    UIVisibility(iv_comnameclear, ViewStates.Gone);
                }
            };
            et_company.AfterTextChanged += (o, e) =>
            {
                if (e.Editable.ToString().Length > 0)
                {
                    UIVisibility(iv_companyclear, ViewStates.Visible);
                    Thread thread = new Thread(() =>
                    {
                        Thread.Sleep(2000);
                        this.RunOnUiThread(() =>
                        {
                            UIVisibility(iv_companyclear, ViewStates.Gone);
                        });
                    }
                   );
                    thread.Start();
                }
                else
                {
                    UIVisibility(iv_companyclear, ViewStates.Gone);
                }
            };
            et_phone.AfterTextChanged += (o, e) =>
            {
                if (e.Editable.ToString().Length > 0)
                {
                    UIVisibility(iv_phoneclear, ViewStates.Visible);
                    Thread thread = new Thread(() =>
                    {
                        Thread.Sleep(2000);
                        this.RunOnUiThread(() =>
                        {
                            UIVisibility(iv_phoneclear, ViewStates.Gone);
                        });
                    }
                  );
                    thread.Start();
                }
                else
                {
                    UIVisibility(iv_phoneclear, ViewStates.Gone);
                }
            };
            et_username.AfterTextChanged += (o, e) =>
            {
                if (e.Editable.ToString().Length > 0)
                {
                    UIVisibility(iv_usernameclear, ViewStates.Visible);
                    Thread thread = new Thread(() =>
                    {
                        Thread.Sleep(2000);
                        this.RunOnUiThread(() =>
                        {
                            UIVisibility(iv_usernameclear, ViewStates.Gone);
                        });
                    }
                   );
                    thread.Start();
                }
                else
                {
                    UIVisibility(iv_usernameclear, ViewStates.Gone);
                }
            };


            iv_comnameclear.Click += delegate
            {
                et_comname.Text = "";
            };
            iv_companyclear.Click += delegate
            {
                et_company.Text = "";
            };
            iv_phoneclear.Click += delegate
            {
                et_phone.Text = "";
            };
            iv_usernameclear.Click += delegate
            {
                et_username.Text = "";
            };

            // Losing focus makes the clear icon Invisible, which keeps its layout space, while the
            // text handlers use Gone.
            et_comname.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_comnameclear, ViewStates.Invisible);
                }
            };
            et_company.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_companyclear, ViewStates.Invisible);
                }
            };
            et_phone.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_phoneclear, ViewStates.Invisible);
                }
            };
            et_username.FocusChange += (o, e) =>
            {
                if (!e.HasFocus)
                {
                    UIVisibility(iv_usernameclear, ViewStates.Invisible);
                }
            };


            // A single title-bar action: "退出" (exit) when no source is given, "返回" (back) when one
            // is.
            string[] menus = new string[] { "退出" };
            if (!string.IsNullOrEmpty(ls_from))
            {
                menus = new string[] { "返回" };
            }
            TitleBar menu = new TitleBar(this, "注册页", menus);
            // The action matches its label: exit the app, or return to LoginActivity.
            menu.Menu1_Click += delegate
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

            menu.Back_Click += delegate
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

            /*提交注册信息*/
            btn_refresh.Click += delegate
            {
                // Hides the soft keyboard first, so the alerts below are not covered by it.
                InputMethodManager imm = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
                if (imm != null)
                {  //得到InputMethodManager的实例
                    imm.HideSoftInputFromWindow(Window.DecorView.WindowToken, HideSoftInputFlags.None);
                }
                string comname = et_comname.Text;
                string company = et_company.Text;
                string phone = et_phone.Text;
                string username = et_username.Text;


                // Checks run in a fixed order and stop at the first failure, so only one alert is
                // shown per attempt.
                if (comname == "") { ShowAlter(this, "公司代码不能为空", "提示："); return; }
                if (company == "") { ShowAlter(this, "公司名称不能为空", "提示："); return; }
                if (phone == "") { ShowAlter(this, "手机号不能为空", "提示："); return; }
                if (username == "") { ShowAlter(this, "用户名不能为空", "提示："); return; }


                // Company code, company name and user name must each be 2 to 30 characters long,
                // counted before the "(pda)" suffix is added.
                if (comname.Length < 2 || comname.Length > 30)
                {
                    ShowAlter(this, "公司代码长度不正确", "提示："); return;
                }
                if (company.Length < 2 || company.Length > 30)
                {
                    ShowAlter(this, "公司名称长度不正确", "提示："); return;
                }
                if (username.Length < 2 || username.Length > 30)
                {
                    ShowAlter(this, "用户名长度不正确", "提示："); return;
                }
                // The phone must be exactly 11 characters that parse as a number: "13800138000"
                // passes, while "1380013800a" or a 10-digit number fails.
                if (phone.Length != 11 || !double.TryParse(phone, out double result2))
                {
                    ShowAlter(this, "手机号不正确", "提示："); return;
                }


                // Blocks a resubmit within 300 seconds of the last successful one. For example,
                // 240 seconds ago is blocked and 360 seconds ago is allowed. A missing or
                // unparseable stored date does not block.
                string lastdate = baseclass.MysysSet.of_GetMySysSet("registerdate", "date", "");
                if (!string.IsNullOrEmpty(lastdate))
                {
                    if (DateTime.TryParse(lastdate, out DateTime dt))
                    {
                        if ((DateTime.Now - dt).TotalSeconds < 300.0)
                        {
                            ShowAlter(this, "你已经提交过注册信息,请等待管理员审核或通知管理员!", "提示：");
                            return;
                        }
                    }
                }


                Thread thread = new Thread(() =>
                  {

                      string driverno = Tools.DeviceID;
                      string DATE = string.Empty;
                      menu.ShowMessage("正在提交注册信息,请稍后...");
                      // The timestamp comes from the first server domain. A reply starting with
                      // "OK" has that prefix stripped, and any other reply falls back to the
                      // device clock.
                      DATE = Tools.HttpGet($"{Tools.appDomain[0]}login4/of_get.ashx?{"action=getdate"}");
                      if (DATE.StartsWith("OK"))
                      {
                          DATE = DATE.Substring(2);
                      }
                      else
                      {
                          DATE = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                      }

                      //注册添加pda标志
                      username = username + "(pda)";

                      // The form is built by plain string formatting, so field values are inserted
                      // exactly as typed.
                      var sb = "action=driver&driverno={0}&date={1}&comname={2}&myname={3}&mobile={4}&company={5}";
                      sb = string.Format(sb, driverno, DATE, comname, username, phone, company);

                      string result = string.Empty;


                      // Tries each domain in order and stops at the first non-empty reply that
                      // does not begin with "-1". If none qualifies, result holds the last
                      // domain's reply.
                      foreach (var item in Tools.appDomain)
                      {
                          result = Tools.HttpPost($"{item}login4/of_get.ashx", sb);
                          if (!string.IsNullOrEmpty(result) && result.IndexOf("-1") != 0)
                          {
                              break;
                          }
                      }




                      menu.HideMessage();
                      if (string.IsNullOrEmpty(result))
                      {
                          ShowAlter(this, "服务器返回了错误信息,注册失败", "提示：");
                          return;
                      }
                      // Success is a reply starting with "OK". The fields are cleared and the
                      // button disabled on the UI thread, and the registerdate stamp that drives
                      // the 300-second check is stored.
                      if (result.StartsWith("OK"))
                      {
                          RunOnUiThread(() =>
                              {
                                  /*clear*/
                                  btn_refresh.Enabled = false;
                                  et_comname.Text = "";
                                  et_company.Text = "";
                                  et_phone.Text = "";
                                  et_username.Text = "";

                              });
                          baseclass.MysysSet.of_SetMySysSet("registerdate", "date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "");
                          ShowAlter(this, "注册成功,请等待管理员审核或通知管理员审核!", "提示：");
                      }
                      else
                      {
                          // Any other non-empty reply is shown to the user, followed by a failure
                          // note.
                          ShowAlter(this, $"{result},注册失败!", "提示：");
                      }

                  }
                  );
                thread.Start();

            };


            /*获取测试账号*/
            btn_register.Click += delegate
            {
                // Network work runs off the UI thread. The request includes the current tick
                // count, so each request differs, along with the device ID.
                new Thread(() =>
                {
                string deviceid = Tools.DeviceID;

                menu.ShowMessage("正在获取测试账号,请稍后...");
                string driverinfo = $"action=gettesusert&driverno={deviceid}&date={DateTime.Now.Ticks}";
                string result = string.Empty;
                result = Tools.HttpGet("http://push.example/appregister?" + driverinfo);
                menu.HideMessage();
                JObject json = null;
                // A reply that is not valid JSON ends the attempt with an alert. A valid object
                // without the expected keys shows empty values, because of the null-conditional
                // reads.
                try
                {
                    json = JObject.Parse(result);
                }
                catch
                {
                    ShowAlter(this, "获取失败,请稍后再试!", "提示：");
                    return;
                }
                string username = json["username"]?.ToString();
                string userpwd = json["password"]?.ToString();
                RunOnUiThread(() =>
                {
                var builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("测试账号信息：");
                builder.SetMessage($"用户名:{username}\n密码:{userpwd}");
                builder.SetCancelable(false);
                // Confirming opens the start page, but this activity is not finished here.
                builder.SetNegativeButton("确定", delegate
                {
                    StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                   );
                UIBuilderShow(this, builder);
                });
                }).Start();
            };

            // The company code field gets focus first, and each field and the submit button get a
            // FocusChange listener object.
            et_comname.RequestFocus();
            et_comname.OnFocusChangeListener = new FocusChange(this);
            et_company.OnFocusChangeListener = new FocusChange(this);
            et_phone.OnFocusChangeListener = new FocusChange(this);
            et_username.OnFocusChangeListener = new FocusChange(this);
            btn_refresh.OnFocusChangeListener = new FocusChange(this);

            // On TV devices the text is darkened and three fields are prefilled, so only the
            // company code needs typing.
            if (Tools.IsTvDevice(this))
            {
                textview.SetTextColor(Android.Graphics.Color.Black);
                et_company.Text = "电视系统";
                et_phone.Text = "13800138000";
                et_username.Text = Tools.DeviceID;
            }
        }




        /// <summary>
        /// Back back-dates "logindate" by 30 days and returns to the start page or to
        /// LoginActivity, chosen by ls_from. It then still calls the base handler.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                string compid = "default";
                string set = "logindate";
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(compid, set, dt.ToString("yyyy-MM-dd HH:mm:ss"), "");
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
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Handles the first Back key-down (repeat count 0) here and returns true, so that
            // event is not passed on to base dispatching. It takes the same steps as OnKeyDown.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down && e.RepeatCount == 0)
            {
                string compid = "default";
                string set = "logindate";
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(compid, set, dt.ToString("yyyy-MM-dd HH:mm:ss"), "");
                if (string.IsNullOrEmpty(ls_from))
                {
                    this.StartActivity(new Intent(this, typeof(StartPageActivity)));
                }
                else
                {
                    this.StartActivity(new Intent(this, typeof(LoginActivity)));
                }
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
