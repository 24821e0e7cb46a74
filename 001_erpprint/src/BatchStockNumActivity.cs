/*
 * Looks up a product and shows either its stock per batch or its stock movements in one store. The
 * product is chosen by a scanned or typed QR code, which ReadQRCode parses for the goods code, or
 * by a keyword search over the local goodsno table whose results BatchStockNumAdapter lists; that
 * adapter sets ai_position and calls ManualOutOne. Both paths end in GetBatchStockNum, which on a
 * background thread asks ERPGet for batch stock when cb_1 is checked or for stock changes in the
 * selected store when cb_0 is checked, then fills list_store inside an overlay. The store chosen
 * in the spinner is saved with MysysSet and restored at startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using baseclass;
using Android.Text;
using Android.Views;
using Android.Util;
using ZXing.Mobile;
using ZXing;
using Android.Media;

namespace erp.print
{
    [Activity(Label = "批次库存查询")]
    public class BatchStockNumActivity : BaseActivity
    {
        private ListView list_main;
        private DataTable adt_main;
        private EditText txt_sarch;
        private ImageView iv_pwdClear;
        private CheckBox cb_out;
        private TitleBar menu;
        private ImageView btn_scan;

        //版面
        RelativeLayout firstcheck_layer_main;
        LinearLayout firstcheck_hint_layer;
        ListView list_store;
        TextView firstcheck_hint_title;
        Button firstcheck_hint_submit;
        RadioButton cb_0;
        RadioButton cb_1;
        LinearLayout outone_lay_store;
        Spinner sp_store;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.print_main_batchstockinquiry);
            txt_sarch = FindViewById<EditText>(Resource.Id.bs_edit_search);
            iv_pwdClear = (ImageView)this.FindViewById(Resource.Id.iv_main_out_clear);
            cb_out = FindViewById<CheckBox>(Resource.Id.cb_out);
            var btnClear = FindViewById<Button>(Resource.Id.iv_pi_clear);
            list_main = FindViewById<ListView>(Resource.Id.lv_goodslist);
            cb_0 = FindViewById<RadioButton>(Resource.Id.rb_0);
            cb_1 = FindViewById<RadioButton>(Resource.Id.rb_1);
            //初始化标题栏
            this.menu = new TitleBar(this, "查询库存记录", new string[] { "返回首页" });
            // Both the menu entry and the back button open MainActivity and close this screen.
            this.menu.Menu1_Click += delegate(object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            this.menu.Back_Click += delegate(object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            firstcheck_layer_main = FindViewById<RelativeLayout>(Resource.Id.firstcheck_layer_main);
            firstcheck_hint_layer = FindViewById<LinearLayout>(Resource.Id.firstcheck_hint_layer);
            firstcheck_hint_title = FindViewById<TextView>(Resource.Id.firstcheck_hint_title);
            list_store = FindViewById<ListView>(Resource.Id.firstcheck_hint_store);
            firstcheck_hint_submit = FindViewById<Button>(Resource.Id.firstcheck_hint_submit);
            // The empty handler makes the overlay clickable, so taps on it are absorbed instead of
            // reaching the list beneath; only the submit button hides it.
            firstcheck_layer_main.Click += delegate (object a, EventArgs b)
            {
            };
            firstcheck_hint_submit.Click += delegate (object a, EventArgs b)
            {
                Tools.HideKeyboard(this);
                UIVisibility(firstcheck_layer_main, ViewStates.Gone);
            };
            outone_lay_store = FindViewById<LinearLayout>(Resource.Id.outone_lay_store);
            sp_store = FindViewById<Spinner>(Resource.Id.sp_outone_store);

            // 初始化下拉菜单
            string defalutstore = baseclass.MysysSet.of_GetMySysSet("BatchStockNumActivity", "defaultstor");

            // 1 查仓库
            int int_storeindex = -1;
            // Store names come from the local SQLite store table, skipping names that contain the
            // marker in the LIKE pattern.
            DataTable dt = baseclass.SqliteHelper.ExecuteDataTable("select sto_name from store where sto_name not like '%待检%'");
            List<string> drop_list = new List<string>();
            // The placeholder takes index 0, so each store sits one position after its row index
            // in dt.
            drop_list.Add("请选择");
            foreach (DataRow dr in dt.Rows)
            {
                drop_list.Add(dr["sto_name"].ToString().Trim());
                if (dr["sto_name"].ToString().Trim() == defalutstore)
                {
                    // Shifted by one for the placeholder: with stores A, B, C and saved default B,
                    // IndexOf gives 1 and the spinner selects index 2.
                    int_storeindex = dt.Rows.IndexOf(dr) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, drop_list.ToArray());
            sp_store.ItemSelected += Sp_store_ItemSelected;
            // When no store name matches the saved default, the spinner stays on the placeholder.
            if (int_storeindex != -1)
            {
                sp_store.SetSelection(int_storeindex);
            }
            
            // 事件
            btnClear.Click += delegate
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            iv_pwdClear.Click += delegate
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                // Enter sends the typed text through QR parsing, the same path as a camera scan;
                // other keys are marked unhandled so the box still receives them.
                if (e.KeyCode == Keycode.Enter)
                {
                    Search(txt_sarch.Text);
                }
                else
                {
                    e.Handled = false;
                }
            };
            txt_sarch.TextChanged += (o, e) =>
            {
                // Every edit runs the keyword search, so the result list updates while typing.
                Search();
            };

            //扫描初始化
            //实例化扫描类
            btn_scan = FindViewById<ImageView>(Resource.Id.lv_btn_scan);
            // The scanner is initialised with the application before any Scan call from the
            // button.
            MobileBarcodeScanner.Initialize(Application);
            btn_scan.Click += async (object o, EventArgs e) => {
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                menu.HideMessage();
                // A null result means the scan screen closed without a code, which is reported and
                // ends the handler.
                if (null == result)
                {
                    this.UIToast("取消了扫描");
                    return;
                }
                if (!string.IsNullOrEmpty(result.Text))
                {
                    this.Search(result.Text);
                }
            };

            // The store row is shown only while cb_0 is checked, because only the stock-change
            // query uses the store.
            cb_0.CheckedChange += (o, e) => {
                if (e.IsChecked)
                {
                    outone_lay_store.Visibility = ViewStates.Visible;
                }
                else
                {
                    outone_lay_store.Visibility = ViewStates.Gone;
                }
            };

            //指针停留
            txt_sarch.RequestFocus();
        }

        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string line = sp_store.SelectedItem?.ToString();
            // The placeholder is never saved as the default store.
            if (line == "请选择")
            {
                return;
            }

            //记录默认值
            baseclass.MysysSet.of_SetMySysSet("BatchStockNumActivity", "defaultstor", line);
        }

        private void Search(string scantext="")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                // Clearing the box fires TextChanged, which calls Search with no argument; the
                // keyword is then empty, so that nested call returns without touching the list.
                this.txt_sarch.Text = "";

                //解析二维码
                Hashtable ht = new Hashtable();
                // ReadGoods fills ht with the fields parsed from the code; a false return shows
                // nothing, and a true return with a non-empty ErrStr still means the code was
                // rejected.
                if (ReadQRCode.ReadGoods(scantext, out ht))
                {
                    //错误，应该返回错误信息
                    if (ReadQRCode.ErrStr != "")
                    {
                        RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                        Tools.HideKeyboard(this);
                        this.txt_sarch.RequestFocus();
                        MP3Sound(false);
                        ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                        return;
                    }

                    string id = ht["id"]?.ToString();
                    string code = ht["code"]?.ToString();
                    string num = ht["num"]?.ToString();
                    string seq = ht["seq"]?.ToString();
                    string specnum= ht["specnum"]?.ToString();

                    // Only the goods code from the parsed fields drives the lookup.
                    GetBatchStockNum(code);

                }

            }
            else
            {
                // Without scan text, the content of the search box is a keyword matched against
                // goods name and number.
                this.adt_main = new DataTable();
                string keyword = this.txt_sarch.Text.Trim();
                string sql0 = "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno ";
                sql0 += " where 1=1 ";
                if (!string.IsNullOrEmpty(keyword))
                {
                    List<string> colname = new List<string>();
                    colname.Add("goo_name");
                    colname.Add("goo_no");
                    // GetFilter turns the keyword into two WHERE fragments: filter_1 is tried
                    // first and filter is the wider fallback, each query capped at 30 rows.
                    gydatatable.GetFilter(colname, keyword, out string filter,out string filter_1);

                    string sql_query = sql0 + " and " + filter_1 + " limit 30 ";
                    string sql_query_1 = sql0 + " and " + filter + " limit 30 ";
                    DataTable table = new DataTable();
                    DataTable table_1 = new DataTable();
                    table = SqliteHelper.ExecuteDataTable(sql_query);
                    if (table != null)
                    {
                        // Choice by first-query count: 0 rows uses the second query alone, 1 to 19
                        // rows appends second-query rows, 20 or more keeps the first result as it
                        // is.
                        if (table.Rows.Count == 0)//全匹配找不到，使用部分匹配搜索
                        {
                            table = SqliteHelper.ExecuteDataTable(sql_query_1);
                        }
                        else if (table.Rows.Count < 20)
                        {
                            //合并结果
                            table_1 = SqliteHelper.ExecuteDataTable(sql_query_1);
                            if (table_1 != null)
                            {
                                foreach (DataRow dr in table_1.Rows)
                                {
                                    // Rows whose goo_code is already present are skipped, so the
                                    // merged table stays unique on goo_code. Example: 5
                                    // first-query rows plus 12 second-query rows, 3 of them
                                    // repeats, give 14 rows.
                                    if (table.Select("goo_code='" + dr["goo_code"].ToString() + "'").Length == 0)
                                    {
                                        DataRow dtNewRow1 = table.NewRow();
                                        dtNewRow1["goo_code"] = dr["goo_code"];
                                        dtNewRow1["goo_no"] = dr["goo_no"];
                                        dtNewRow1["goo_name"] = dr["goo_name"];
                                        dtNewRow1["goo_unit"] = dr["goo_unit"];
                                        dtNewRow1["specnum"] = dr["specnum"];
                                        dtNewRow1["content"] = dr["content"];
                                        table.Rows.Add(dtNewRow1);
                                    }
                                }
                            }

                        }
                    }
                    adt_main = table;
                }
                else
                {
                    return;
                }

                // A null table means the SQLite query failed; SqliteHelper.SqlErr is shown
                // together with the base SQL.
                if (adt_main == null)
                {
                    ShowAlter(this, "查询出错:" + SqliteHelper.SqlErr + sql0, "提示：");
                    return;
                }
                try
                {
                    // The primary key needs goo_code present and unique in every row; if setting
                    // it fails, the error is shown and the list is left unchanged.
                    adt_main.PrimaryKey = new DataColumn[] { adt_main.Columns["goo_code"] };
                }
                catch
                {
                    ShowAlter(this, "设置主键出错:" + SqliteHelper.SqlErr + sql0, "提示：");
                    return;
                }
                // The adapter receives the same table as adt_main, so a position it hands to
                // ManualOutOne indexes the row it displays.
                list_main.Adapter = new BatchStockNumAdapter(this, adt_main);
            }
        }

        //手动调拨
        public int ai_position;
        /// <summary>
        /// Reads the row whose index the adapter stored in ai_position, which must be set first; an
        /// empty goods code is reported and focus returns to the search box instead of querying.
        /// </summary>
        public void ManualOutOne()
        {
            DataRow dr = adt_main.Rows[ai_position];
            string goo_code = dr["goo_code"]?.ToString();
            if (string.IsNullOrEmpty(goo_code))
            {
                MP3Sound(false);
                ShowAlter(this, "未取到商品信息,\n请重新选择盘点商品", "提示：");
                //指针停留
                txt_sarch.RequestFocus();
                return;
            }

            this.GetBatchStockNum(goo_code);
        }


        //拿到盘点数量
        private void GetBatchStockNum(string goocode)
        {
            // The ERP calls run on a new thread so the UI thread is not blocked while waiting;
            // LoadStore and LoadStoreFlow set list contents through RunOnUiThread.
            new Thread(new ThreadStart(() =>
            {
                // The two checkboxes are tested independently: each checked one runs its own
                // query, and with neither checked the thread ends without doing anything.
                if (cb_1.Checked)
                {
                    //查询批次信息
                    menu.ShowMessage("正在获取数据");
                    if (!IsLogin(menu))
                    {
                        return;
                    }
                    menu.ShowMessage("正在获取批次信息,请稍后...");
                    string returnmsg = ERPGet.GetBatchStockNum(goocode,out DataTable outinfo);
                    menu.HideMessage();
                    // Any return other than the exact text OK is treated as an error message and
                    // shown as is.
                    if (returnmsg != "OK")
                    {
                        MP3Sound(false);
                        ShowAlter(this, returnmsg, "提示：");
                        return;
                    }
                    // No rows means the product has no stock records; LoadStore relies on at least
                    // one row being present.
                    if (outinfo == null || outinfo.Rows.Count == 0)
                    {
                        MP3Sound(false);
                        ShowAlter(this, "查询的品种没有库存记录", "提示：");
                        return;
                    }
                    MP3Sound(true);
                    LoadStore(outinfo);
                    UIVisibility(firstcheck_layer_main, ViewStates.Visible);
                }
                if (cb_0.Checked)
                {
                    //查询出库流水
                    string storename = sp_store.SelectedItem?.ToString();
                    // The movement query needs a real store, so the placeholder stops it before
                    // any login or network call.
                    if (storename == "请选择")
                    {
                        MP3Sound(false);
                        ShowAlter(this, "请选选择仓库", "提示：");
                        return;
                    }
                    // The store code is looked up by display name in the local store table, since
                    // GetBatchStockChange takes the code rather than the name.
                    string storecode = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name="+storename});
                   
                    menu.ShowMessage("正在获取数据");
                    if (!IsLogin(menu))
                    {
                        return;
                    }
                    menu.ShowMessage("正在获取库存流水信息,请稍后...");
                    // Movements of this product in the chosen store come back in outinfo, with OK
                    // meaning success.
                    string returnmsg = ERPGet.GetBatchStockChange(goocode, storecode, out DataTable outinfo);
                    menu.HideMessage();
                    if (returnmsg != "OK")
                    {
                        ShowAlter(this, returnmsg, "提示：");
                        return;
                    }
                    if (outinfo == null || outinfo.Rows.Count == 0)
                    {
                        MP3Sound(false);
                        ShowAlter(this, "查询的品种没有库存记录", "提示：");
                        return;
                    }
                    MP3Sound(true);
                    LoadStoreFlow(outinfo);
                    UIVisibility(firstcheck_layer_main, ViewStates.Visible);
                }

            }
            )).Start();
           
        }

        private void LoadStore(DataTable adt_store)
        {
            // Goods number and name are read from row 0, which the caller has checked exists, and
            // head all rows together with the row count.
            string goo_no = gydatatable.of_GetData(adt_store, 0, "goo_no", "");
            string goo_name = gydatatable.of_GetData(adt_store, 0, "goo_name", "");

            // 刷新UI
            RunOnUiThread(() =>
            {
                // View changes run on the UI thread because this method is called from the worker
                // thread in GetBatchStockNum.
                firstcheck_hint_title.Text = $"{goo_no} {goo_name} ({adt_store.Rows.Count}条批次记录)";
                // 填入模型
                list_store.Adapter = new BatchStockItemAdapter(this, adt_store);
            });
        }

        private void LoadStoreFlow(DataTable adt_store)
        {
            string save_json = baseclass.Json.DataTableToJson(adt_store);
            save_json = save_json ?? "";


            string goo_code = gydatatable.of_GetData(adt_store, 0, "goo_code", "");
            // Goods number and name are looked up in the local goodsno table by the goo_code of
            // row 0.
            string goo_no = SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + goo_code });
            string goo_name = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + goo_code });

            // The two columns are added so every row carries number and name for
            // BatchStockChangeItemAdapter; Columns.Add throws if the returned table already has
            // either column, so it must not.
            adt_store.Columns.Add("goo_no", typeof(string));
            adt_store.Columns.Add("goo_name", typeof(string));
            foreach (DataRow row in adt_store.Rows)
            {
                row["goo_no"] = goo_no;
                row["goo_name"] = goo_name;
            }

            // 刷新UI
            RunOnUiThread(() =>
            {
                // The header shows number, name and the count of movement rows.
                firstcheck_hint_title.Text = $"{goo_no} {goo_name} ({adt_store.Rows.Count}条流水记录)";
                // 填入模型
                list_store.Adapter = new BatchStockChangeItemAdapter(this, adt_store);
            });
        }
    }

}
