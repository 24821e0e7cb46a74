/*
 * Looks up a shipping order by a typed or scanned number, copies it from the server into the local
 * SQLite tables outone and outmany, and then opens OutManyActivity for it. Search is the entry
 * point for the search button, the Enter key and the barcode scanner. It checks the text on the
 * calling thread, does network and database work on a background thread, and comes back to the UI
 * thread to navigate. DownOutOne is a bulk path: it downloads orders within a month window
 * together with their details and batch rows, saves them, and reloads adt_main from local data.
 * The static savers do the row copying for both paths. OutOneAdapter shows each order's totals and
 * a scan status, and each row's button opens the same detail screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;
using System.Data;
using System.Threading;
using System;
using baseclass;

namespace erp.print
{
    [Activity(Label = "出货单")]
    public class OutOneActivity : BaseActivity
    {
        /// <summary>
        /// List view that OutOneAdapter rows are meant for.
        /// </summary>
        ListView list_main;
        /// <summary>
        /// Local order list. It starts empty in OnCreate and is refilled by DownOutOne from the
        /// local query whose columns OutOneAdapter reads.
        /// </summary>
        DataTable adt_main;
        EditText txt_sarch;
        ImageView iv_pwdClear;
        CheckBox cb_out;
        TitleBar menu;
        ImageView btn_scan;

        /// <summary>
        /// Builds the screen, wires the title bar, search box, clear icon and scanner, then calls
        /// Search once with an empty box. That call only hides the clear icon and the keyboard.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.OutOne);

            // The "name" value comes from OnSaveInstanceState, so this toast appears only when the
            // activity is recreated from saved state.
            if (savedInstanceState != null)
            {
                string name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }

            // Both title-bar actions, and the Back key below, go to MainActivity and finish this
            // activity, so it does not stay on the back stack.
            menu = new TitleBar(this, "出货单查询", new string[] { "返回首页" });
            menu.Menu1_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            txt_sarch = FindViewById<EditText>(Resource.Id.txt_search);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            cb_out = FindViewById<CheckBox>(Resource.Id.cb_out);
            // The checkbox stays in the layout but is hidden on this screen.
            cb_out.Visibility = ViewStates.Gone;
            Button btn_sarch = FindViewById<Button>(Resource.Id.btn_sarch);

            list_main = FindViewById<ListView>(Resource.Id.listView1);


            btn_sarch.Click += new System.EventHandler(Btn_sarch_Click);

            iv_pwdClear.Click += delegate
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                // Only Enter is marked as handled, so other keys still reach the EditText as
                // normal typing.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    Search(txt_sarch.Text, true);
                }
            };

            //扫描
            btn_scan = (ImageView)FindViewById(Resource.Id.barcode);
            // The scanner library is initialised with the Application before any
            // MobileBarcodeScanner is created in the click handler.
            MobileBarcodeScanner.Initialize(Application);
            btn_scan.Click += async delegate
            {
                //开始扫描
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new MobileBarcodeScanner();
                // Scan is awaited, so the click handler resumes after the scanner closes. A null
                // result means the user cancelled.
                var result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }

                // A scan with empty text is ignored silently. Any other text is written into the
                // box and searched as if it had been typed.
                if (!string.IsNullOrEmpty(result.Text))
                {
                    Search(result.Text, true);
                }
                return;
            };


            adt_main = new System.Data.DataTable();
            Search();
            txt_sarch.RequestFocus();
        }


        /// <summary>
        /// Takes a month count written like "3月", removes the 月 suffix and parses the number. For
        /// "3月" the query covers three months back from now up to the end of today. If parsing
        /// fails, TryParse leaves ll_month at 0, so the window starts at the current moment.
        /// </summary>
        void DownOutOne(string ls_day)
        {
            ls_day = ls_day.Replace("月","");
            int ll_month = 1;
            int.TryParse(ls_day, out ll_month);


            // Server query for orders of type 'b' whose haveoutstock is 'N', newest first. The
            // date bounds are added below through of_SetCol.
            string ls_sql_main = @"SELECT out_no,out_date,cus_code,human,remark,
                                    haveout,salecusname,stockcode,modifydate
                                    from outone
                                    where outtype='b'
                                    and haveoutstock='N'
                                    order by out_date desc,out_no ASC";

            // The #detail placeholder is replaced later by the order numbers found in the header
            // query, for both the detail query and the batch query.
            string ls_sql_detail = @"SELECT goods_code,out_no,num,manymemo,outmanyid,
                                    seq,remark,batchseq,validdate,location
                                    FROM outmany
                                    WHERE out_no in(#detail)";

            string ls_sql_batchnum = @"select batchseq,stockcode,goo_code,billnum,billno,billtype,batchid
                                    from batchnum 
                                    where billtype='outone' and billno in(#detail)";

            n_findby_From lnv_sql_main = new n_findby_From();
            lnv_sql_main.SetSQL(ls_sql_main);
            // Header fetch is limited to 200 rows per page. The detail and batch fetches use 20000
            // because they can hold many rows per order.
            lnv_sql_main.PageSize = 200;
            lnv_sql_main.of_SetCol("out_date_b", "out_date", ">=", DateTime.Now.AddMonths(-ll_month).ToString("yyyy-MM-dd HH:mm:ss"));
            lnv_sql_main.of_SetCol("out_date_e", "out_date", "<", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));


            // Everything from the login check to the local reload runs off the UI thread. Progress
            // text goes through menu.ShowMessage and problems go through ShowAlter.
            new Thread(new ThreadStart(delegate
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage(string.Format("正在下载{0},请稍后...",  "主表"));
                DataTable ldt_main = new DataTable();
                ldt_main = lnv_sql_main.ExecuteDataTable();
                // No headers means there is nothing to fetch details for, so the download stops
                // with a failure sound and an alert.
                if (ldt_main == null || ldt_main.Rows.Count == 0)
                {
                    MP3Sound(false);
                    menu.HideMessage();
                    ShowAlter(this, "没有查询到出货单记录", "提示：");
                    return;
                }

                menu.ShowMessage(string.Format("正在下载{0},请稍后...", "明细表"));
                // Joins every out_no from the header table, using "," as separator and "'" as
                // quote, so the list fits the IN (#detail) clause of both follow-up queries.
                string ls_out_nos = Tools.DataTableColumnsToString(ldt_main, "out_no", ",", "'");
                ls_sql_detail = ls_sql_detail.Replace("#detail", ls_out_nos);
                n_findby_From lnv_sql_detail = new n_findby_From();
                lnv_sql_detail.SetSQL(ls_sql_detail);
                lnv_sql_detail.PageSize = 20000;
                DataTable ldt_detail = new DataTable();
                ldt_detail = lnv_sql_detail.ExecuteDataTable();
                // Headers without details count as a failed download, and nothing is saved yet at
                // this point. In contrast, the batch step below fails only on null, so an empty
                // batch table still lets saving go ahead.
                if (ldt_detail == null || ldt_detail.Rows.Count == 0)
                {
                    MP3Sound(false);
                    menu.HideMessage();
                    ShowAlter(this, "出货单明细表下载失败", "提示：");
                    return;
                }

                menu.ShowMessage(string.Format("正在下载{0},请稍后...", "批次表"));
                ls_sql_batchnum = ls_sql_batchnum.Replace("#detail", ls_out_nos);
                n_findby_From lnv_sql_batchnum = new n_findby_From();
                lnv_sql_batchnum.SetSQL(ls_sql_batchnum);
                lnv_sql_batchnum.PageSize = 20000;
                DataTable ldt_batchnum = new DataTable();
                ldt_batchnum = lnv_sql_batchnum.ExecuteDataTable();
                if (ldt_batchnum == null)
                {
                    MP3Sound(false);
                    menu.HideMessage();
                    ShowAlter(this, "批次表下载失败", "提示：");
                    return;
                }

                menu.ShowMessage(string.Format("正在保存{0}...", "主表"));
                // Passing null keeps each row's own out_no instead of forcing one shared number.
                of_SaveOutone(ldt_main, null);

                menu.ShowMessage(string.Format("正在保存{0}...", "明细表"));

                of_SaveOutmany(ldt_detail, null);




                menu.ShowMessage(string.Format("正在保存{0}...", "批次表"));
                // All batch rows share one SqliteDbca, which is committed and closed once after
                // the loop.
                SqliteDbca idbca = new SqliteDbca();
                foreach (DataRow ldr_temp in ldt_batchnum.Rows)
                {
                    Sqlite_create_sql ls_sql = new Sqlite_create_sql(idbca, "batchnum");
                    ls_sql.of_AddCol("batchseq", ldr_temp["batchseq"]);
                    ls_sql.of_AddCol("stockcode", ldr_temp["stockcode"]);
                    ls_sql.of_AddCol("goo_code", ldr_temp["goo_code"]);
                    ls_sql.of_AddCol("billnum", ldr_temp["billnum"]);
                    ls_sql.of_AddCol("billno", ldr_temp["billno"]);
                    ls_sql.of_AddCol("billtype", ldr_temp["billtype"]);
                    ls_sql.of_AddCol("batchid", ldr_temp["batchid"]);
                    ls_sql.of_execute();
                }
                idbca.CommitAndClose();

                menu.ShowMessage(string.Format("正在加载{0}...", "出货单"));

                // Reloads at most 100 local orders, newest first. totalpiecenum is the sum of
                // outmany.num for each order and pdanum is the sum of pda_outmany.num; these are
                // the columns the adapter reads.
                adt_main = SqliteHelper.ExecuteDataTable(@"select 
                        outone.out_no,   
                        outone.out_date,   
                        outone.cus_code,   
                        outone.human,   
                        outone.remark,   
                        outone.haveout,
                        outone.salecusname,  
                        outone.stockcode,
                        outone.modifydate,
                        (select SUM(outmany.num) from outmany where outmany.out_no=outone.out_no) as totalpiecenum,                        
                        (select SUM(num) from pda_outmany where pda_outmany.out_no=outone.out_no) as pdanum
                         from outone
                        order by outone.out_date desc,out_no asc limit 100");
                Search();
                menu.HideMessage();
            })).Start();
        }


        /// <summary>
        /// Runs a search on whatever text the box holds at that moment.
        /// </summary>
        private void Txt_sarch_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            Search();
        }

        private void Btn_sarch_Click(object sender, System.EventArgs e)
        {
            Tools.HideKeyboard(this);
            Search();
        }

        /// <summary>
        /// A non-empty scantext replaces the box content first. The box is then cleared whatever
        /// happens, so after each attempt the field is empty for the next scan. isScan is not read
        /// in this body.
        /// </summary>
        public void Search(string scantext = "", bool isScan = false)
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }

            string ls_billno = txt_sarch.Text.Trim();
            txt_sarch.Text = "";

            if (ls_billno != "")
            {
                // Rejects any number that contains & = : ; + , or a space, or whose length is
                // outside 3 to 20. For example "AB" (2 characters) fails, while a 12-character
                // number with none of those characters passes.
                if (ls_billno.IndexOf("&") != -1 || ls_billno.IndexOf("=") != -1 || ls_billno.IndexOf(":") != -1 || ls_billno.IndexOf(";") != -1 || ls_billno.IndexOf("+") != -1 || ls_billno.IndexOf(",") != -1 || ls_billno.IndexOf(" ") != -1 || ls_billno.Length < 3 || ls_billno.Length > 20)
                {

                    RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();

                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码格式不正确,未被识别为有效的出货单号,请重新扫描", "提示：");
                    txt_sarch.RequestFocus();
                    return;
                }

                new Thread(new ThreadStart(delegate
                {
                    if (!IsLogin(menu)) { return; }
                    menu.ShowMessage("正在获取出货单信息,请稍后...");

                    DataTable ldt_main = new DataTable();
                    DataTable ldt_detail = new DataTable();
                    // "OK" means success. Any other return value is shown as the dialog message,
                    // and the box gets focus back for the next scan.
                    string ls_ret = ERPGet.GetOutOne(ls_billno, out ldt_main, out ldt_detail);
                    menu.HideMessage();
                    if (ls_ret != "OK")
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(this);
                        builder.SetTitle("提示");
                        builder.SetMessage(ls_ret);
                        builder.SetNegativeButton("确定", (a, b) => { });
                        UIBuilderShow(this, builder);
                        RunOnUiThread(() => { txt_sarch.RequestFocus(); });
                        return;
                    }

                    // Both local tables are wiped first, so after a successful lookup they hold
                    // only this order's header and detail rows. pda_outmany is not touched here.
                    SqliteHelper.ExecuteNonQuery("delete from outone");
                    SqliteHelper.ExecuteNonQuery("delete from outmany");

                    of_SaveOutone(ldt_main, null);


                    menu.ShowMessage(string.Format("正在保存{0}...", "明细表"));

                    of_SaveOutmany(ldt_detail, null);

                    MP3Sound(true);

                    // Uses the first header row's out_no. The parameter is passed as a name=value
                    // string. A null or empty sum becomes "0" so the next screen always gets a
                    // number.
                    var totalpiecenum = SqliteHelper.ExecuteScalar(@"select SUM(outmany.num) from outmany where outmany.out_no = @out_no ", "@out_no=" + ldt_main.Rows[0]["out_no"].ToString());
                    if (string.IsNullOrEmpty(totalpiecenum))
                    {
                        totalpiecenum = "0";
                    }
                    // Starting the activity and finishing this one are posted to the UI thread.
                    // out_no and totalnum are the extras OutManyActivity receives, the same keys
                    // the adapter button sends.
                    RunOnUiThread(() =>
                    {
                        Intent intent = new Intent();
                        Bundle bundle = new Bundle();
                        bundle.PutString("out_no", ldt_main.Rows[0]["out_no"].ToString());
                        bundle.PutString("totalnum", totalpiecenum);
                        intent.PutExtras(bundle);
                        intent.SetClass(this, typeof(OutManyActivity));
                        StartActivity(intent);
                        OverridePendingTransition(Resource.Animation.fade, Resource.Animation.hold);
                        Finish();
                    });


                })).Start();
            }
            else
            {
                RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                Tools.HideKeyboard(this);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Stored so OnCreate can detect a restore and show the saved name in a toast.
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is caught on key down here and the event is consumed by returning true. The key
            // goes to MainActivity just like the title bar's back action.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// 把出货单主表存入本地outone; as_outno不为空时用它作单号(汇总单)
        /// </summary>
        public static void of_SaveOutone(DataTable adt_main, string as_outno)
        {
            // Each row becomes one insert into outone through a shared SqliteDbca, committed once
            // at the end. An empty table still opens the connection and commits it with no rows.
            SqliteDbca idbca = new SqliteDbca();
            foreach (DataRow ldr_temp in adt_main.Rows)
            {
                Sqlite_create_sql ls_sql = new Sqlite_create_sql(idbca, "outone");
                ls_sql.of_AddCol("out_no", as_outno ?? ldr_temp["out_no"]);
                ls_sql.of_AddCol("out_date", ldr_temp["out_date"]);
                ls_sql.of_AddCol("modifydate", ldr_temp["modifydate"]);
                ls_sql.of_AddCol("cus_code", ldr_temp["cus_code"]);
                ls_sql.of_AddCol("salecusname", ldr_temp["salecusname"]);
                ls_sql.of_AddCol("human", ldr_temp["human"]);
                ls_sql.of_AddCol("remark", ldr_temp["remark"]);
                ls_sql.of_AddCol("haveout", ldr_temp["haveout"]);
                ls_sql.of_AddCol("stockcode", ldr_temp["stockcode"]);
                ls_sql.of_execute();
            }
            idbca.CommitAndClose();
        }

        /// <summary>
        /// 把出货单明细表存入本地outmany; as_outno不为空时用它作单号(汇总单)
        /// </summary>
        public static void of_SaveOutmany(DataTable adt_detail, string as_outno)
        {
            // Works the same way as of_SaveOutone, but for outmany. An as_outno that is not null
            // gives every detail row that single order number.
            SqliteDbca idbca = new SqliteDbca();
            foreach (DataRow ldr_temp in adt_detail.Rows)
            {
                Sqlite_create_sql ls_sql = new Sqlite_create_sql(idbca, "outmany");
                ls_sql.of_AddCol("outmanyid", ldr_temp["outmanyid"]);
                ls_sql.of_AddCol("out_no", as_outno ?? ldr_temp["out_no"]);
                ls_sql.of_AddCol("goods_code", ldr_temp["goods_code"]);
                ls_sql.of_AddCol("manymemo", ldr_temp["manymemo"]);
                ls_sql.of_AddCol("remark", ldr_temp["remark"]);
                ls_sql.of_AddCol("num", ldr_temp["num"]);
                ls_sql.of_AddCol("seq", ldr_temp["seq"]);
                ls_sql.of_AddCol("batchseq", ldr_temp["batchseq"]);
                ls_sql.of_AddCol("validdate", ldr_temp["validdate"]);
                ls_sql.of_AddCol("location", ldr_temp["location"]);
                ls_sql.of_execute();
            }
            idbca.CommitAndClose();
        }
    }

    /// <summary>
    /// Binds a DataTable whose rows hold out_no, salecusname, out_date, totalpiecenum and pdanum,
    /// one row per list item.
    /// </summary>
    public class OutOneAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;
        DateTime clickDate;

        public OutOneAdapter(Activity context, DataTable items)
        {
            this.Items = items;
            this.context = context;
        }

        public override int Count
        {
            get { return this.Items.Rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Returns the row's owning table, which is the same object for every position. GetItem
        /// returns null, so callers read Items directly.
        /// </summary>
        public override DataTable this[int position]
        {
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            ViewHolder holder = null;
            // A new row view is inflated only when none is recycled. Its view lookups are cached
            // in a ViewHolder stored in Tag, so a reused view skips FindViewById.
            if (convertView == null)
            {
                row = context.LayoutInflater.Inflate(Resource.Layout.itembill, null);

                holder = new ViewHolder();
                holder.outno = (TextView)row.FindViewById<TextView>(Resource.Id.billno);
                holder.cus = (TextView)row.FindViewById<TextView>(Resource.Id.customer);
                holder.outdate = (TextView)row.FindViewById<TextView>(Resource.Id.date);
                holder.totalnum = (TextView)row.FindViewById<TextView>(Resource.Id.totalnum);
                holder.pdanum = (TextView)row.FindViewById<TextView>(Resource.Id.pdanum);
                holder.human = (TextView)row.FindViewById<TextView>(Resource.Id.human);
                holder.submit = (Button)row.FindViewById<Button>(Resource.Id.btn_submit);
                holder.pos = position;

                row.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }
            string totalpiecenum = Items.Rows[position]["totalpiecenum"]?.ToString();
            string pdanum = Items.Rows[position]["pdanum"]?.ToString();
            string out_no = Items.Rows[position]["out_no"]?.ToString();
            // An order with no pda_outmany rows gets a null sum, which is shown and parsed as 0.
            if (string.IsNullOrEmpty(pdanum))
            {
                pdanum = "0";
            }
            holder.outno.Text = out_no;
            holder.cus.Text = Items.Rows[position]["salecusname"]?.ToString();
            holder.outdate.Text = Items.Rows[position]["out_date"]?.ToString();
            holder.totalnum.Text = totalpiecenum;
            holder.pdanum.Text = pdanum;

            decimal pdanumm;
            decimal totalnumm;
            decimal.TryParse(pdanum, out pdanumm);
            decimal.TryParse(totalpiecenum, out totalnumm);

            // The three checks are not exclusive, so the last match sets the label. With a total
            // of 10: pda 0 gives 未处理, pda 4 gives 未扫完, and pda 10 gives 已扫完. With a total of 0 and
            // pda 0, the first and last checks both match, so the label ends as 已扫完.
            if (pdanumm <= 0)
            {
                holder.human.Text = "未处理";
            }
            if (pdanumm > 0 && pdanumm < totalnumm)
            {
                holder.human.Text = "未扫完";
            }

            if (pdanumm >= totalnumm)
            {
                holder.human.Text = "已扫完";
            }

            // A new handler is attached every time the view is bound, so a recycled button can
            // hold several. The out_no check lets only the handler captured for the order now on
            // display go on.
            holder.submit.Click += delegate (object sender, EventArgs args)
            {
                if (holder.outno.Text == out_no)
                {
                    // clickDate is shared by every row in the adapter, so two clicks less than 200
                    // ms apart count as one. The first click compares against the default DateTime
                    // and always passes.
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                    {
                        return;
                    }
                    clickDate = DateTime.Now;

                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("out_no", holder.outno.Text);
                    bundle.PutString("totalnum", holder.totalnum.Text);
                    intent.PutExtras(bundle);
                    intent.SetClass(context, typeof(OutManyActivity));
                    context.StartActivity(intent);
                    context.OverridePendingTransition(Resource.Animation.fade, Resource.Animation.hold);
                    // Like a successful Search, this finishes the host activity after opening
                    // OutManyActivity with the same out_no and totalnum extras.
                    context.Finish();
                }
            };

            return row;
        }

        /// <summary>
        /// Inherits Java.Lang.Object because View.Tag only stores Java objects.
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
}
