/*
 * Test screen that fills a list view with twenty generated purchase rows through BuyMainAdapter.
 * The title bar's menu item, its back button and the hardware back key each start MainActivity and
 * finish this screen. OnSaveInstanceState stores a fixed name that OnCreate shows as a toast when
 * the screen is recreated from saved state.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Data;

namespace erp.print
{
    [Activity(Label = "测试LIstView")]
    public class BuyMainActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Android requires window features to be requested before content is set, so this must
            // stay ahead of SetContentView.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.buy_main);

            if (savedInstanceState!=null)
            {
                //获取数据
                string name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }

            TitleBar menu = new TitleBar(this, "测试List View", new string[] { "返回首页" });
            menu.Menu1_Click += delegate (object o, EventArgs e)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += delegate (object o, EventArgs e)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            ListView listView = FindViewById<ListView>(Resource.Id.listview);

            DataTable dt = new DataTable();
            dt.Columns.Add("cusname");
            dt.Columns.Add("goono");
            dt.Columns.Add("gooname");
            dt.Columns.Add("buynum");
            dt.Columns.Add("unnum");
            dt.Columns.Add("num");
            // Rows 0 to 19; for i = 3, buynum and num are 3 and unnum is 3 plus a random value
            // from 10 to 99, so between 13 and 102.
            for (int i = 0; i < 20; i++)
            {
                DataRow row = dt.NewRow();
                row["cusname"] = "供应商名称供应商名称" + i.ToString();
                row["goono"] = "商品编号：No12345" + i.ToString();
                row["gooname"] = "商品名称：测试商品" + i.ToString();
                row["buynum"] = i;
                row["unnum"] = i + new Random().Next(10,100);
                row["num"] = i;
                dt.Rows.Add(row);
            }
            // With goono as primary key, adding a row with an existing goono throws; the generated
            // values differ because each ends with i.
            dt.PrimaryKey = new DataColumn[] { dt.Columns["goono"] };//控制重复
            listView.Adapter = new BuyMainAdapter(this, dt);
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "buymain");
            base.OnSaveInstanceState(outState);
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)//点击了返回键
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // A Back press navigates only on the first down event (RepeatCount 0); true is
            // returned for both down and up, so Back never reaches OnKeyDown through this path.
            if (e.KeyCode == Keycode.Back)
            {
                if (e.Action == KeyEventActions.Down && e.RepeatCount == 0)
                {
                    this.StartActivity(new Intent(this, typeof(MainActivity)));
                    Finish();
                }
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
