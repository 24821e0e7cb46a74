/*
 * Holds three UI pieces. GetPackPlanMainAdapter lists packaging-material plan bills with their
 * date, workshop, an optional store name from the local store table, quantities and a taken
 * status. Its button opens GetPackPlanDetailActivity for that bill and finishes the current
 * screen. GoodsNoActivity searches the local goodsno table as the user types, merging the results
 * of two filter queries, and binds them to GoodsNoAdapter. That adapter shows each product and, on
 * a button tap, stores the row position in the activity's ai_position and calls ManualOutOne,
 * which opens GoodsPhotoActivity for the product. Both adapters debounce taps with a 200 ms
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Data;
using System.Security.Cryptography;
using Android.Graphics;

namespace erp.print
{
    //包材领料计划
    public class GetPackPlanMainAdapter : BaseAdapter<DataTable>
    {
        /// <summary>
        /// Bill rows, indexed by list position.
        /// </summary>
        DataTable Items;
        Activity context;

        /// <summary>
        /// Time of the last accepted tap, shared by all rows of this adapter.
        /// </summary>
        DateTime clickDate;
        public GetPackPlanMainAdapter(Activity context, DataTable items)
        {
            Items = items;
            this.context = context;
        }

        public override int Count
        {
            get { return Items.Rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override DataTable this[int position]
        {
            // Returns the row's owning table, which is the bound table for every valid position;
            // an out-of-range position throws from Rows.
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Always null; rows are read through the indexer or the table.
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;

            // Child views are looked up and cached only for a newly inflated row view; a recycled
            // view reuses its stored holder.
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_main_get_packplanout, null);

                var listItemTag = (int)view.Tag;

                holder = new ViewHolder();
                
                holder.outno = view.FindViewById<TextView>(Resource.Id.textView_pack_plan_outno);
                holder.cus = view.FindViewById<TextView>(Resource.Id.textView_get_plan_cus);
                holder.outdate = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_outdate);
             

                holder.totalnum = view.FindViewById<TextView>(Resource.Id.textView_get_plan_total_num);
                holder.pdanum = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_pdanum);
                holder.human = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_human);

                holder.submit = view.FindViewById<Button>(Resource.Id.list_packplan_no_submit);

                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }  //end convertView==null


            string ls_num = Items.Rows[position]["num"]?.ToString();
            string ls_pdanum = Items.Rows[position]["pdanum"]?.ToString();
            string ls_outno = Items.Rows[position]["billno"]?.ToString();
            string ls_cus = Items.Rows[position]["goo_name"]?.ToString();
            string ls_outdate = Items.Rows[position]["insdate"]?.ToString();
            string ls_wh = Items.Rows[position]["sto_name"]?.ToString();

            // When a stock code is present, it is replaced by a label holding the store name
            // looked up in the local store table, and that label is appended to the bill number
            // shown.
            string ls_savestockcode = Items.Rows[position]["savestockcode"]?.ToString();
            if (!string.IsNullOrEmpty(ls_savestockcode))
            {
                ls_savestockcode = " 仓库:" + baseclass.SqliteHelper.ExecuteScalar("select sto_name from store where sto_code=@code", "@code=" + ls_savestockcode);
            }

            // A missing handheld count shows as 0.
            if (string.IsNullOrEmpty(ls_pdanum)) { ls_pdanum = "0"; }

            holder.outno.Text = ls_outno + ls_savestockcode;
            holder.cus.Text = ls_cus;
            // insdate is converted by GyConvert.of_ToDatetime and shown as a two-digit year, month
            // and day, followed by the workshop name.
            holder.outdate.Text = baseclass.GyConvert.of_ToDatetime(ls_outdate).ToString("yy-MM-dd") + " 车间:" + ls_wh;
            holder.totalnum.Text = ls_num;
            holder.pdanum.Text = ls_pdanum;

            decimal ld_pdanum = 0, ld_num = 0;

            // Quantities that do not parse become 0 through TryParse.
            decimal.TryParse(ls_pdanum, out ld_pdanum);
            decimal.TryParse(ls_num, out ld_num);

            // These are three separate ifs, so a later match overwrites an earlier one. With num 0
            // and pdanum 0, the first sets the unhandled label and the third then sets fully
            // taken, because 0 >= 0. With num 10, a pdanum of 4 gives not fully taken, and 10 or
            // more gives fully taken.
            if (ld_pdanum <= 0)
            {
                holder.human.Text = "未处理";
            }
            if (ld_pdanum > 0 && ld_pdanum < ld_num)
            {
                holder.human.Text = "未领完";
            }
            if (ld_pdanum >= ld_num)
            {
                holder.human.Text = "已领完";
            }


            // Before acting, the handler checks that the bill label now shown matches the one
            // composed for this row, then applies the 200 ms debounce.
            holder.submit.Click += (object sender, EventArgs args) =>
            {
                if (holder.outno.Text == ls_outno + ls_savestockcode)
                {
                    var time = DateTime.Now - clickDate;
                    if (System.Math.Abs(time.TotalMilliseconds) < 200)
                    {
                        return;
                    }

                    var editText1 = context.FindViewById<Android.Widget.Spinner>(Resource.Id.inone_storetype);

                    clickDate = DateTime.Now;

                   
                    //跳转到包材领料明细
                    var intent = new Intent();
                    // The detail screen receives only the bill number and bill type P, not a
                    // table, and the host activity finishes after starting it.
                    Bundle bundle = new Bundle();
                    bundle.PutString("billno", ls_outno);
                    bundle.PutString("billtype", "P");
                    intent.PutExtras(bundle);
                    intent.SetClass(context, typeof(GetPackPlanDetailActivity));
                    context.StartActivity(intent);
                    context.OverridePendingTransition(Resource.Animation.AnimationRight, Resource.Animation.AnimationLeft);
                    context.Finish();

                }
            };

            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can sit in a View's Tag; pos is set only when the
        /// view is first inflated.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView outno;
            public TextView cus;
            public TextView outdate;


            public TextView totalnum;
            public TextView pdanum;
            public TextView human;

            public Button submit;

            public int pos;
        }
    }
    /// <summary>
    /// 产品图片信息
    /// </summary>
    [Activity(Label = "产品图片信息")]
    public class GoodsNoActivity : BaseActivity
    {
        /// <summary>
        /// Title bar whose single menu item and back arrow both return to MainActivity.
        /// </summary>
        TitleBar menu;

        EditText txt_sarch;
        Button btn_clear;
        ListView list_main;
        /// <summary>
        /// Current search result; ManualOutOne reads the row at ai_position from it.
        /// </summary>
        DataTable adt_main;
        /// <summary>
        /// Row index set by GoodsNoAdapter just before it calls ManualOutOne.
        /// </summary>
        public int ai_position = 0;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            base.OnCreate(savedInstanceState);
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.main_speedout_goodsno);
            menu = new TitleBar(this, "产品图片信息", new[] { "返回首页" }); ;

            menu.Menu1_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };

            menu.Back_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };

            txt_sarch = FindViewById<EditText>(Resource.Id.txt_speedout_goodsno_sarch);
            btn_clear = FindViewById<Button>(Resource.Id.btn_return);
            list_main = FindViewById<ListView>(Resource.Id.list_speedout_goodsno);

            // Loads the default list once, then reruns the search on every text change.
            Search("");
            txt_sarch.TextChanged += (object o, global::Android.Text.TextChangedEventArgs e) =>
            {
                Search("");
            };

            // Clearing non-empty text fires TextChanged, which reloads the default list.
            btn_clear.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
        }
        public void Search(string scantext="")
        {
            // Each call replaces the result table and binds a new adapter, so the list follows the
            // current text.
            adt_main = new DataTable();
             string ls_nosearch = txt_sarch.Text.Trim();
            // The where 1=1 lets each filter be appended with and.
            string ls_sql = "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno ";
            ls_sql += " where 1=1 ";
            if (!string.IsNullOrEmpty(ls_nosearch))
            {
                List<string> strlist = new List<string>();
                strlist.Add("goo_name");
                strlist.Add("goo_no");

                string filter = "";
                string filter2 = "";
                // GetFilter builds two where fragments over goo_name and goo_no from the search
                // text; the query using filter2 runs first, and the one using filter supplements
                // it.
                baseclass.gydatatable.GetFilter(strlist, ls_nosearch, out filter, out filter2);
                string ls_sql2 = ls_sql + " and " + filter2 + " limit 30 ";
                string ls_sql3 = ls_sql + " and " + filter + " limit 30 ";
                DataTable ldt = new DataTable();
                DataTable ldt2 = new DataTable();
                // If the filter2 query returns no rows, the filter query's rows are used as they
                // are. If it returns 1 to 19 rows, rows from the filter query whose goo_code is
                // not already present are appended. With 20 or more rows it is kept alone. For
                // example, 5 rows plus a second result of 30 that shares 3 codes gives 32 rows.
                ldt = baseclass.SqliteHelper.ExecuteDataTable(ls_sql2);
                if (ldt != null)
                {
                    if (ldt.Rows.Count == 0)
                    {
                        ldt = baseclass.SqliteHelper.ExecuteDataTable(ls_sql3);  //主查询无数据 则把明细查询的值赋上
                    }
                    else if (ldt.Rows.Count < 20)
                    {
                        ldt2 = baseclass.SqliteHelper.ExecuteDataTable(ls_sql3);
                        if (ldt2 != null)
                        {
                            foreach (DataRow ldr in ldt2.Rows)
                            {
                                // Select on goo_code keeps duplicates out, which matters because
                                // goo_code becomes the primary key below.
                                if (ldt.Select("goo_code='" + ldr["goo_code"]?.ToString() + "'").Length == 0)
                                {
                                    DataRow ldr2 = ldt.NewRow();
                                    ldr2["goo_code"] = ldr["goo_code"];
                                    ldr2["goo_no"] = ldr["goo_no"];
                                    ldr2["goo_name"] = ldr["goo_name"];
                                    ldr2["goo_unit"] = ldr["goo_unit"];
                                    ldr2["specnum"] = ldr["specnum"];
                                    ldr2["content"] = ldr["content"];
                                    ldt.Rows.Add(ldr2);
                                }
                            }
                        }
                    }
                }
                adt_main = ldt;
            }
            else
            {
                // With no search text, only the first 10 products are listed.
                ls_sql += " limit 10 ";
                adt_main = baseclass.SqliteHelper.ExecuteDataTable(ls_sql);
            }
            // A null table is reported with SqliteHelper.SqlErr and the query text, and the list
            // keeps its previous adapter.
            if (adt_main == null)
            {
                ShowAlter(this, "查询出错:" + baseclass.SqliteHelper.SqlErr + ls_sql, "提示：");
                return;
            }

            try
            {
                // Setting goo_code as the primary key throws if its values are not unique or
                // contain nulls; that case is reported instead of binding the list.
                adt_main.PrimaryKey = new DataColumn[] { adt_main.Columns["goo_code"] };
            }
            catch
            {
                ShowAlter(this, "设置主键出错:" + baseclass.SqliteHelper.SqlErr + ls_sql, "提示：");
                return;
            }

            list_main.Adapter = new GoodsNoAdapter(this, adt_main);

        }
        public void ManualOutOne()
        {

            // Reads the row chosen in the adapter; an empty goo_code stops with an error sound and
            // an alert.
            var listrow = adt_main.Rows[ai_position];
            string ls_gooname = listrow["goo_name"]?.ToString();
            string ls_goocode = listrow["goo_code"]?.ToString();
            string ls_spec = listrow["specnum"]?.ToString();
            if (string.IsNullOrEmpty(ls_goocode))
            {
                this.MP3Sound(false);
                ShowAlter(this, "未取到商品信息,\n请重新选择商品", "提示：");
                txt_sarch.RequestFocus();
                return;
            }
      
            // Opens GoodsPhotoActivity with the trimmed code and name without finishing this
            // activity.
            var intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("goocode", ls_goocode.Trim());
            bundle.PutString("gooname", ls_gooname.Trim());
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(GoodsPhotoActivity));
            this.StartActivity(intent);

        }
        //退出
        public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
        {
            // Back opens MainActivity, finishes this activity and consumes the event.
            if (keyCode == Keycode.Back)              //捕捉返回键  
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Every Back event is consumed, but navigation happens only on key-down, so the
            // matching key-up does not start MainActivity a second time.
            if (e.KeyCode == Keycode.Back)              //捕捉返回键  
            {
                if (e.Action == KeyEventActions.Down)
                {
                    this.StartActivity(new Intent(this, typeof(MainActivity)));
                    this.Finish();
                }
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }

    /// <summary>
    /// List adapter for product rows from GoodsNoActivity's search. Taps are passed back to that
    /// activity through a cast, so it must be the host.
    /// </summary>
    public class GoodsNoAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;

        /// <summary>
        /// Time of the last accepted tap, shared by all rows.
        /// </summary>
        DateTime clickDate;
        public GoodsNoAdapter(Activity context, DataTable items)
        {
            Items = items;
            this.context = context;
        }

        public override int Count
        {
            get { return Items.Rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override DataTable this[int position]
        {
            // Returns the bound table for any valid position.
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Always null.
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;

            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_speedout_goodsno, null);

                var listItemTag = (int)view.Tag;

                holder = new ViewHolder();
          
                holder.gooname = view.FindViewById<TextView>(Resource.Id.gooname);
                holder.goono = view.FindViewById<TextView>(Resource.Id.goodno);
                holder.content = view.FindViewById<TextView>(Resource.Id.goodcont);
                holder.check = view.FindViewById<Button>(Resource.Id.speedout_goodno_check);

                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }  //end convertView==null

            string ls_goo_code = Items.Rows[position]["goo_code"]?.ToString();
            string ls_goo_no = Items.Rows[position]["goo_no"]?.ToString();
            string ls_goo_name = Items.Rows[position]["goo_name"]?.ToString();
            string ls_goo_unit = Items.Rows[position]["goo_unit"]?.ToString();
            string ls_spec = Items.Rows[position]["specnum"]?.ToString();
            string ls_content = Items.Rows[position]["content"]?.ToString();

            // An empty spec is shown as 0. Otherwise it is parsed and shown with at most two
            // decimals: for example, 12.500 shows as 12.5, and unparsable text shows as 0.
            if (string.IsNullOrEmpty(ls_spec)) { ls_spec = "0"; }

            decimal spec;
            decimal.TryParse(ls_spec, out spec);


            holder.gooname.Text = ls_goo_name;

            holder.goono.Text = ls_goo_no + "  " + spec.ToString("0.##") + "/" + ls_goo_unit;

            holder.content.Text = ls_content;

            // Both views carry the row's goo_code; the click handler compares the name view's tag
            // with the code it captured.
            holder.check.Tag = ls_goo_code;
            holder.gooname.Tag = ls_goo_code;
          
            // After the 200 ms debounce, the position is written to ai_position before
            // ManualOutOne is called, because that method reads the row from there.
            holder.check.Click += (object sender, EventArgs args) =>
            {
                if ((holder.gooname.Tag).ToString() == ls_goo_code)
                {
                    var time = DateTime.Now - clickDate;
                    if (System.Math.Abs(time.TotalMilliseconds) < 200)
                    {
                        return;
                    }

                    clickDate = DateTime.Now;

                    ((GoodsNoActivity)context).ai_position = position;

                    ((GoodsNoActivity)context).ManualOutOne();

                }
            };


            return view;
        }

        /// <summary>
        /// The Java.Lang.Object base lets the holder be stored in the View's Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView gooname;    //商品名称
            public TextView goono;        //规格
            public TextView content;       //含量

            public Button check;          //查看图片

            public int pos;
        }
    }
}
