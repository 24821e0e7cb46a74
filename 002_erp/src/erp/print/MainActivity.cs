/*
 * Shows the main menu screen and routes the user onward from it. OnCreate fills a user/version
 * label and a grid of menu entries from the shared AppMenu.PdaMenuAdapter list, and wires the
 * title-bar actions. It then reads the optional "UpFiles" JSON extra. When that extra describes a
 * file, an update dialog offers DownloadActivity. Otherwise the activity starts LoginActivity or
 * WebActivity at once, depending on whether ErpEntity.PassWord is set, and finishes itself.
 * MainGeidAdapter renders each menu entry as a grid cell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Android.Text;
using Android.Media;

namespace erp.print
{
    [Activity(Label = "ERP移动端", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : BaseActivity
    {
        TitleBar menu;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.mainactivity);
            var tv1 = (TextView)FindViewById(Resource.Id.textView1);
            var companyname = (TextView)FindViewById(Resource.Id.textView7);

            var pi = PackageManager.GetPackageInfo(PackageName, 0);
            var sever_versionCode = pi.VersionName;
            // The version label gets a debug suffix only for debuggable builds, so testers can
            // tell builds apart on screen.
            if (Tools.IsApkInDebug(this))
            {
                sever_versionCode += " debug版本";
            }
            tv1.Text = ErpEntity.UserName + "\n版本: " + sever_versionCode;
            menu = new TitleBar(this, "ERP移动端", "退出", "返回登陆", "上报异常");
            // Menu1 exits through Tools.EXIT, Menu2 returns to login, and Back asks for
            // confirmation before doing the same as Menu2.
            menu.Menu1_Click += delegate
            {
                Tools.EXIT(this);
            };
            menu.Menu2_Click += delegate
            {
                // Writes a "logindate" setting under company "default" that is 30 days before now,
                // then opens LoginActivity and finishes this screen.
                string compid = "default";
                string set = "logindate";
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(-30);
                baseclass.MysysSet.of_SetMySysSet(compid, set, dt.ToString("yyyy-MM-dd HH:mm:ss"), "");
                StartActivity(new Intent(this, typeof(LoginActivity)));
                Finish();
            };

            menu.Back_Click += delegate
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示:");
                builder.SetMessage("确认退出登录吗?");
                // The confirm action is attached to the negative button and repeats Menu2's steps:
                // back-date "logindate" by 30 days, open LoginActivity, finish.
                builder.SetNegativeButton("确定", delegate
                {
                    string compid = "default";
                    string set = "logindate";
                    DateTime dt = DateTime.Now;
                    dt = dt.AddDays(-30);
                    baseclass.MysysSet.of_SetMySysSet(compid, set, dt.ToString("yyyy-MM-dd HH:mm:ss"), "");
                    StartActivity(new Intent(this, typeof(LoginActivity)));
                    Finish();
                }
               );
                builder.SetNeutralButton("取消", delegate
                {
                    //什么都不做即可
                });
                // Not cancelable, so the dialog closes only through one of its two buttons.
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            };

            companyname.Text = baseclass.MysysSet.of_GetMySysSet("company", "companyname", "");
            GridView gridview = FindViewById<GridView>(Resource.Id.gridview);
            List<AppMenu.MainInfo> mainlist = new List<AppMenu.MainInfo>();
            // Builds the visible list from the shared menu list in order. The first entry with an
            // empty name or an unresolvable class shows an alert and stops the loop, so later
            // entries are not added.
            for (int i = 0; i < AppMenu.PdaMenuAdapter.Count; i++)
            {
                var menuInfo = AppMenu.PdaMenuAdapter[i];
                if (string.IsNullOrEmpty(menuInfo.MenuName))
                {
                    ShowAlter(this, $"无法加载菜单,菜单名为空,菜单类型{menuInfo.ClassName},", "提示：");
                    break;
                }
                if (Tools.Typen(menuInfo.ClassName) == null)
                {
                    ShowAlter(this, $"无法加载菜单,系统未找到该菜单,菜单类型{menuInfo.ClassName},", "提示：");
                    break;
                }
                // A missing icon resource (ID 0) is replaced with a default icon name. The entry
                // is changed in the shared list itself, not in a copy.
                if (Tools.GetResourceID(this, menuInfo.IconName) == 0)
                {
                    AppMenu.PdaMenuAdapter[i].IconName = "purchase_96px";
                }
                mainlist.Add(AppMenu.PdaMenuAdapter[i]);
            }
            // An empty list still gets an adapter, so the grid shows nothing after the alert.
            if (mainlist.Count == 0)
            {
                ShowAlter(this, $"{ErpEntity.ComName}的{ErpEntity.UserName},你没有任何菜单权限,请先设置相应权限再使用", "提示：");
            }
            gridview.Adapter = new MainGeidAdapter(this, mainlist);


            // The click handler looks entries up by position in AppMenu.PdaMenuAdapter, not in
            // mainlist.
            gridview.ItemClick += Gridview_ItemClick;

            string UpFiles = Intent.GetStringExtra("UpFiles");
            DataTable dt = null;
            // "[]" is treated like a missing extra, so an empty JSON array never reaches the
            // parser.
            if (!string.IsNullOrEmpty(UpFiles) && UpFiles != "[]")
            {
                dt = baseclass.Json.JsonToDataTable(UpFiles, "json");
            }
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                // Only the first row of the update table is used. Missing columns read as "".
                string filename = baseclass.gydatatable.of_GetData(dt, 0, "filename", "", true);
                string filesize = baseclass.gydatatable.of_GetData(dt, 0, "filesize", "", true);
                string ver = baseclass.gydatatable.of_GetData(dt, 0, "ver", "", true);
                string memo = baseclass.gydatatable.of_GetData(dt, 0, "memo", "", true);
                string ismust = baseclass.gydatatable.of_GetData(dt, 0, "ismust", "", true);

                // Converts bytes to megabytes: for example, "1572864" / 1024 / 1024 = 1.5,
                // formatted with "0.##" as "1.5MB".
                decimal ldec_filesize = baseclass.GyConvert.of_ToDecimal(filesize) / 1024 / 1024;


                filesize = ldec_filesize.ToString("0.##") + "MB";

                // An update row with no filename is ignored, and the screen moves on as if there
                // were no update.
                if (!string.IsNullOrEmpty(filename))
                {

                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("更新提示：");
                    builder.SetMessage($"有新的更新包点击确定下载更新，确定更新吗？\n{filename}\n大小:{filesize}版本:{ver}\n更新说明:{memo}");


                    // Confirm passes the same UpFiles JSON on to DownloadActivity and finishes
                    // this screen.
                    builder.SetNegativeButton("确定", delegate
                    {
                        Intent intt3 = new Intent();
                        Bundle bn3 = new Bundle();
                        bn3.PutString("UpFiles", UpFiles);
                        intt3.PutExtras(bn3);
                        intt3.SetClass(this, typeof(DownloadActivity));
                        this.StartActivity(intt3);
                        OverridePendingTransition(Resource.Animation.push_right_in, Resource.Animation.push_left_out);
                        Finish();
                    }
                    );
                    // Only updates with ismust equal to "Y" hide the cancel button, which makes
                    // the update mandatory. Any other value, including empty, allows skipping.
                    if (ismust != "Y")
                    {
                        builder.SetNeutralButton("取消", delegate
                        {
                            Intent intt3 = new Intent();
                            string UserPassWord = ErpEntity.PassWord;

                            // An empty stored password means the user must log in again; otherwise
                            // the web screen opens directly.
                            if (string.IsNullOrEmpty(UserPassWord))
                            {
                                intt3.SetClass(this.ApplicationContext, typeof(LoginActivity));
                            }
                            else
                            {
                                intt3.SetClass(this.ApplicationContext, typeof(WebActivity));
                            }
                            this.StartActivity(intt3);
                            Finish();
                        }
                      );
                    }
                    builder.SetCancelable(false);
                    UIBuilderShow(this, builder);
                }
                else
                {
                    Intent intt3 = new Intent();
                    string UserPassWord = ErpEntity.PassWord;

                    if (string.IsNullOrEmpty(UserPassWord))
                    {
                        intt3.SetClass(this.ApplicationContext, typeof(LoginActivity));
                    }
                    else
                    {
                        intt3.SetClass(this.ApplicationContext, typeof(WebActivity));
                    }
                    this.StartActivity(intt3);
                    Finish();
                }
            }
            else
            {
                Intent intt3 = new Intent();
                string UserPassWord = ErpEntity.PassWord;

                if (string.IsNullOrEmpty(UserPassWord))
                {
                    intt3.SetClass(this.ApplicationContext, typeof(LoginActivity));
                }
                else
                {
                    intt3.SetClass(this.ApplicationContext, typeof(WebActivity));
                }
                this.StartActivity(intt3);
                Finish();
            }
        }

        /// <summary>
        /// Opens the activity type resolved from the clicked entry's class name and finishes this
        /// screen.
        /// </summary>
        private void Gridview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            AppMenu.MainInfo info = AppMenu.PdaMenuAdapter[e.Position];
            Intent intt = new Intent();
            intt.SetClass(this.ApplicationContext, Tools.Typen(info.ClassName));

            this.StartActivity(intt);
            Finish();
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back returns false without calling the base handler.
            if (keyCode == Keycode.Back)
            {

                return false;
            }
            return base.OnKeyDown(keyCode, e);
        }



    }
    /// <summary>
    /// Grid adapter over a fixed list of menu entries. It holds the activity both as a Context, for
    /// inflating, and as an Activity, for resource lookup.
    /// </summary>
    public class MainGeidAdapter : BaseAdapter<AppMenu.MainInfo>
    {

        List<AppMenu.MainInfo> list;
        Context context;
        Activity activity;
        public MainGeidAdapter(Activity activity, List<AppMenu.MainInfo> as_list)
            : base()
        {
            this.context = activity;
            this.activity = activity;
            this.list = as_list;

        }
        public override AppMenu.MainInfo this[int position]
        {
            get
            {
                return this.list[position];
            }
        }

        public override int Count
        {
            get { return this.list.Count; }
        }

        /// <summary>
        /// Returns null; callers get typed entries through the indexer instead.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Reuses convertView when given and inflates main_item otherwise. It then fills the icon
        /// and the first label.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = null;
            if (convertView == null)
            {
                LayoutInflater layoutInflater = LayoutInflater.From(context);
                view = layoutInflater.Inflate(Resource.Layout.main_item, null);

            }
            else
            {
                view = convertView;
            }
            ImageView imageView1 = view.FindViewById<ImageView>(Resource.Id.imageview1);//图片
            TextView text1 = view.FindViewById<TextView>(Resource.Id.textview1);  //文字1
            TextView text2 = view.FindViewById<TextView>(Resource.Id.textview2);  //文字2

            AppMenu.MainInfo info = this.list[position];
            // Names longer than five characters get a smaller text size, for example a
            // six-character name is shown at size 12.
            if (info.MenuName.Length > 5)
            {
                text1.TextSize = 12;
            }
            imageView1.SetBackgroundResource(Tools.GetResourceID(activity, info.IconName));

            // The label shows DisplayName and falls back to MenuName when DisplayName is null or
            // empty.
            string s_textview2 = info.DisplayName;
            if (string.IsNullOrEmpty(s_textview2))
            {
                s_textview2 = info.MenuName;
            }
            text1.Text = s_textview2;

            view.SetPadding(2, 4, 2, 5);

            return view;
        }







    }






}
