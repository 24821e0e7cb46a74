/*
 * Runs a single-product stock recount. Product labels arrive from the ZXing camera scanner, from
 * hardware-scanner broadcasts or from typed text, and ScanOne stores each accepted label as a row
 * in the local SQLite table checkone. After every change ShowNum recomputes the totals and merges
 * the counted quantities into adt_store, which GetBatchStockNum fills once per product from the
 * ERP on a worker thread. lastGooCode ties the session to one product until the table is emptied.
 * The selected warehouse decides, through IsMustLocation, whether a validated location must be
 * scanned before any product. Submitting uploads the rows; if manually added rows exist,
 * PrientQrCode prints labels for them, otherwise the table is cleared directly.
 */
namespace erp.print
{
    using Android.App;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;
    using Android.Content;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using baseclass;
    using Android.Graphics;
    using Android.Bluetooth;
    using Android.Text;

    /// <summary>
    /// 复盘
    /// </summary>
    [Activity(Label = "复盘")]
    class CheckOneActivity : BaseActivity
    {
        /// <summary>
        /// Title bar whose three menu entries map to Menu1_Click, Menu2_Click and Menu3_Click in
        /// order; its ShowMessage/HideMessage pair is used as the progress indicator, also from
        /// worker threads.
        /// </summary>
        TitleBar menu;
        EditText txt_sarch;
        ImageView iv_pwdClear;
        TextView txt_msg;
        TextView txt_piece;
        TextView txt_num;
        TextView txt_goono;
        ImageView btn_scan;
        private ListView list_store;
        private Spinner sp_store;

        private LinearLayout outone_lay_location;
        private TextView outone_txt_location;
        private EditText outone_edit_location;
        private ImageView outone_btn_scan_location;

        /// <summary>
        /// Set by Sp_store_ItemSelected when the chosen store's needlocation flag is Y; while true,
        /// ScanOne refuses product labels until outone_txt_location holds a location accepted by
        /// ScanLocation.
        /// </summary>
        private bool IsMustLocation = false; //当前品种需要库位模式

        /// <summary>
        /// 最近一次扫描成功的产品编码
        /// </summary>
        private string lastGooCode = "";

        /// <summary>
        /// Batch stock rows from the ERP plus an added pdanum column; null or a table with no rows
        /// means GetBatchStockNum will fetch again, so every reset assigns a new empty DataTable.
        /// </summary>
        private DataTable adt_store = null;

        /// <summary>
        /// Replaced by a new MergePrint for every label printed in PrientQrCode.
        /// </summary>
        MergePrint print;

        /// <summary>
        /// Builds the menu, warehouse spinner, location and product inputs, and the scanner
        /// receiver, then restores any unfinished recount still stored in checkone.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.checkone);

            menu = new TitleBar(this, "库存复盘", new string[] { "删除盘点信息", "重新打印无二维码的单", "返回首页" });

            // Deletes every recount row after confirmation; the confirm action sits on the
            // negative button and cancel on the neutral one.
            menu.Menu1_Click += delegate { //删除数据

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("确认删除库存复盘记录吗?");

                builder.SetNegativeButton("确定", delegate {

                    // Counting first lets an empty table report "no records" instead of showing a
                    // success message for a delete that removed nothing.
                    int noupload = SqliteHelper.ExecuteScalarNum("select count(*) from checkone", new string[] { });
                    if (noupload <= 0)
                    {
                        txt_sarch.RequestFocus();
                        ShowAlter(this, "没有库存复盘记录", "提示：");
                        return;
                    }

                    int ret = SqliteHelper.ExecuteNonQuery("delete from checkone", new string[] { });
                    // A negative result from ExecuteNonQuery is treated as failure; zero or more
                    // deleted rows count as success.
                    if (ret < 0)
                    {
                        ShowAlter(this, "删除失败", "提示：");
                        return;
                    }

                    this.UIText(outone_txt_location, "");
                    txt_sarch.RequestFocus();
                    // With the table now empty, ShowNum sees a zero total and also clears
                    // lastGooCode, so the next scan may start a different product and trigger a
                    // new batch fetch.
                    adt_store = new DataTable();
                    ShowNum();
                    ShowAlter(this, "删除成功", "提示：");
                    
                });

                builder.SetNeutralButton("取消", delegate {
                    txt_sarch.RequestFocus();
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
         };

            // Prints labels only for rows entered by hand (isadd='Y'); scanned rows already carry
            // labels.
            menu.Menu2_Click += delegate {//重新打印
                PrientQrCode();
            };

            menu.Menu3_Click += delegate {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            menu.Back_Click += delegate {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };


            txt_sarch = this.FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            Button btn_clear = this.FindViewById<Button>(Resource.Id.btn_clear);
            Button btn_submit = this.FindViewById<Button>(Resource.Id.btn_submit);

            Button btn_add = this.FindViewById<Button>(Resource.Id.outone_add);
                        
            txt_piece = this.FindViewById<TextView>(Resource.Id.txt_piece);
            txt_num = this.FindViewById<TextView>(Resource.Id.txt_num);
            txt_goono = this.FindViewById<TextView>(Resource.Id.txt_goono);
            txt_msg = this.FindViewById<TextView>(Resource.Id.txt_msg);

            sp_store = this.FindViewById<Spinner>(Resource.Id.sp_store);
            list_store = this.FindViewById<ListView>(Resource.Id.list_store);

            //为默认仓库赋值
            string defaultstor = MysysSet.of_GetMySysSet("checkone", "defaultstor");
            // Spinner position of the saved default warehouse, or -1 when it is absent from the
            // store table.
            int sp_selidx = -1;
            //没有选仓库，默认为最后一次选择的仓库
            var sp_source = SqliteHelper.ExecuteDataTable(@"select sto_name from store where sto_name not like '%待检%'", new string[] { });
            List<string> poujiestr = new List<string>();
            // Position 0 holds the placeholder, so every store name sits one position later than
            // its data row.
            poujiestr.Add("请选择");//这个用来当做初始的显示条数据,一选仓库就不会显示这个提示的数据了
            foreach (DataRow dr in sp_source.Rows)
            {
                poujiestr.Add(dr["sto_name"].ToString().Trim());
                if (dr["sto_name"].ToString().Trim() == defaultstor)
                {
                    // Offset by one for the placeholder: the third data row (index 2) becomes
                    // spinner position 3.
                    sp_selidx = sp_source.Rows.IndexOf(dr) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, poujiestr.ToArray());
            // Subscribed before SetSelection, so the restored warehouse also goes through the
            // location-mode logic.
            sp_store.ItemSelected += Sp_store_ItemSelected;
            if (sp_selidx != -1)
            {
                sp_store.SetSelection(sp_selidx);
            }

            //扫描头初始化
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            outone_lay_location = FindViewById<LinearLayout>(Resource.Id.outone_lay_location);
            outone_txt_location = FindViewById<TextView>(Resource.Id.outone_txt_location);
            outone_edit_location = FindViewById<EditText>(Resource.Id.outone_edit_location);
            outone_btn_scan_location = FindViewById<ImageView>(Resource.Id.outone_btn_scan_location);
            //手工输入改变值
            outone_edit_location.TextChanged += (o, e) =>
            {
                // AfterCount above 1 means several characters arrived in one change, as with a
                // paste or a scanner burst; single typed characters wait for Enter instead.
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation();
                }
            };

            //回车表示扫描完成
            outone_edit_location.KeyPress += (sender, e) =>
            {
                // Only Enter is marked handled, so ordinary keys still edit the field.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {//扫描器一般回回车
                    ScanLocation();
                }
            };

            //扫描二维码
            outone_btn_scan_location.Click += async (o, e) =>
            {
                // Camera scan for a location code; a null result means the scanner was dismissed
                // without reading anything.
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }

                // An empty decoded text is ignored without any message.
                if (!string.IsNullOrEmpty(result.Text))
                {
                    ScanLocation(result.Text);
                    return;
                }
            };

            btn_submit.Click += Btn_submit_Click;
            btn_add.Click += Outone_btn_add_Click; 

            iv_pwdClear.Click += (o, e) =>
            {
                // Hides the clear icon as well; the TextChanged handler only ever shows it.
                this.UIVisibility(iv_pwdClear, Android.Views.ViewStates.Gone);
                txt_sarch.Text = "";//清空方式
                Tools.HideKeyboard(this);
            };

            //文本改变事件
            txt_sarch.TextChanged += (o, e) =>
            {
                // The icon is shown whenever text is present; ScanOne and the clear button hide it
                // again.
                if (txt_sarch.Text != "")
                {
                    this.RunOnUiThread(() =>
                    {
                        this.UIVisibility(iv_pwdClear, Android.Views.ViewStates.Visible);
                    });
                }
            };

            //清空原文本，便于录入新的内容
            btn_clear.Click += (o, e) =>
            {
                txt_sarch.Text = "";//清空方式
                Tools.HideKeyboard(this);
                this.UIVisibility(iv_pwdClear, Android.Views.ViewStates.Gone);
            };

            // Scanners that type into the field end with Enter, which submits the current text
            // through ScanOne.
            txt_sarch.KeyPress += (sender, e) =>
              {
                  e.Handled = e.KeyCode == Keycode.Enter;

                  if (e.KeyCode == Keycode.Enter)
                  { //扫描器一般回回车
                      ScanOne();
                  }
              };

            btn_scan = FindViewById<ImageView>(Resource.Id.iv_scan);
            //扫描头初始化
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            // Camera scan for a product label, handled exactly like typed or broadcast input.
            btn_scan.Click += async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }

                if (!string.IsNullOrEmpty(result.Text))
                {
                    ScanOne(result.Text);
                    return;
                }
            };

            //注册扫描广播
            IntentFilter filter = new IntentFilter();
            // Both broadcast actions are accepted so hardware scanners sending either one reach
            // the same receiver, which passes the decoded text to ScanOne.
            filter.AddAction("android.intent.ACTION_DECODE_DATA"); //默认广播
            filter.AddAction("com.android.decodewedge.decode_action"); //广播二
            filter.AddCategory("com.android.decodewedge.decode_category");
            dereceiver = new DeCodeReceiver();
            this.RegisterReceiver(dereceiver, filter);
            dereceiver.QrCodeResult = new DeCodeReceiver.QrCodeDelegate(ScanOne);

            // checkone lives in SQLite, so rows from an interrupted session survive the activity
            // and are offered for continuation here.
            int noupload = SqliteHelper.ExecuteScalarNum("select count(*) from checkone", new string[] { });
            if (noupload > 0)
            {
                // Any row's code will do, because ScanOne refuses a different code while
                // lastGooCode is set.
                lastGooCode = SqliteHelper.ExecuteScalar("select code from checkone", new string[] { });
                string goono = SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + lastGooCode });
                string gooname = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + lastGooCode });

                // With lastGooCode now set, ShowNum also starts the batch stock fetch for this
                // product.
                ShowNum();
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("未盘完提示：");
                builder.SetMessage(
                   string.Format(
                   "当前有未完成的品种【{0}】【{1}】" +
                   "\r\n请继续盘完此品种,否则请删除复盘记录以开始新的复盘." +
                   "", goono, gooname)
                   );

                // Keeps the stored rows; scanning continues with the same product.
                builder.SetNegativeButton("继续", delegate {
                    txt_sarch.RequestFocus();
                });

                // Drops the unfinished rows; the empty table resets lastGooCode and adt_store
                // through ShowNum.
                builder.SetNeutralButton("删除未完成品种", delegate {

                    int ret = SqliteHelper.ExecuteNonQuery("delete from checkone", new string[] { });
                    if (ret < 0)
                    {
                        ShowAlter(this, "删除失败", "提示：");
                        return;
                    }

                    txt_sarch.RequestFocus();
                    adt_store = new DataTable();
                    ShowNum();
                    ShowAlter(this, "删除成功", "提示：");

                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            }
        }

        /// <summary>
        /// 无二维码单据数量录入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Outone_btn_add_Click(object sender, EventArgs e)
        {

            // Pieces per package of the current product; it stays 0 when goodsno has no parsable
            // value, and then every quantity fails the check against it below.
            decimal ld_specnum = 0;//规格数
            int noupload = SqliteHelper.ExecuteScalarNum("select count(*) from checkone", new string[] { });
            // Manual rows copy the product code, id, location, batch and expiry from an existing
            // row, so at least one scanned row is required.
            if (noupload <= 0) {
                ShowAlter(this, "没有已扫描的二维码，录入无二维码的产品之前，必须先至少扫描一个已有二维码的品种", "提示：");
                return;
            }

            // The product comes from whichever row the query returns first; all rows share one
            // product.
            string ls_code = SqliteHelper.ExecuteScalar("select code from checkone limit 1", new string[] { });

            string specnum = SqliteHelper.ExecuteScalar("select specnum from goodsno where goo_code=@code", new string[] { "@code=" + ls_code });

            decimal.TryParse(specnum, out ld_specnum);

            //数量录入
            var input = new EditText(this);
            // Digits only and at most 5 characters, so typed input cannot exceed 99999.
            input.InputType = Android.Text.InputTypes.ClassNumber;
            input.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(5) });
            input.Gravity = GravityFlags.Center;

            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("录入无二维码的产品：\r\n【有多件时，请每次录入一件，分多次录入】");
            builder.SetMessage("请输入数量：");
            builder.SetView(input);
            builder.SetNegativeButton("确定", delegate {
                string num = input.Text;
                int ip_num = 0;
                // Non-numeric or empty text leaves ip_num at 0, which the range check reports as a
                // quantity error.
                int.TryParse(num, out ip_num);
                if (ip_num <= 0 || ip_num > 100000)
                {
                    BaseActivity.ShowAlter(this, "数量错误", "提示：");
                    return;
                }

                // A manual entry is at most one package: with specnum 10, an entry of 12 is
                // rejected and 10 is accepted.
                if (ld_specnum < ip_num)
                {
                    BaseActivity.ShowAlter(this, "数量不得大于规格数", "提示：");
                    return;
                }

#region 新增的数据从最近一次录入的数据复制而来
                // Source row for the copied fields; without ORDER BY, "limit 1" takes whatever row
                // SQLite returns first.
                var topone = SqliteHelper.ExecuteDataTable("select id,batchseq,validdate,location from checkone limit 1", new string[] { });
                // Manual rows get negative sequence numbers; the loop takes the first free one, so
                // with -1 and -2 already used, newseq ends at -3.
                int newseq = -1;//新录入的序列号
                //查看-1的存在不存在
                while (SqliteHelper.ExecuteScalarNum("select count(*) from checkone where seq=@seq", new string[] { "@seq=" + newseq.ToString() }) > 0)
                {
                    newseq--;
                }
                // Fraction of a package: 4 entered with specnum 10 gives 0.4, stored as "0.4"; the
                // checks above guarantee ld_specnum ≥ ip_num > 0, so the divisor is never zero.
                decimal ld_piece = ip_num / ld_specnum;//每件数量
                Sqlite_create_sql sql = new Sqlite_create_sql("checkone");
                sql.of_AddCol("id", gydatatable.of_GetData(topone, 0, "id", ""));
                sql.of_AddCol("code", ls_code);
                sql.of_AddCol("num", num);
                sql.of_AddCol("piece", ld_piece.ToString("0.##"));
                sql.of_AddCol("seq", newseq);
                sql.of_AddCol("location", gydatatable.of_GetData(topone, 0, "location", ""));
                sql.of_AddCol("batchseq", gydatatable.of_GetData(topone, 0, "batchseq", ""));
                sql.of_AddCol("validdate", gydatatable.of_GetData(topone, 0, "validdate", ""));
                sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // isadd Y marks the row for label printing in PrientQrCode and makes UpLoadOne
                // print instead of clearing.
                sql.of_AddCol("isadd", "Y");
                sql.of_execute();

                // Refreshes totals and the stock list so the new row counts toward pdanum.
                ShowNum();
                MP3Sound(true);
                Tools.HideKeyboard(this);
                txt_sarch.RequestFocus();
                BaseActivity.ShowAlter(this, "录入成功!", "提示：");
#endregion
            });
            builder.SetNeutralButton("取消", delegate { });
            UIBuilderShow(this, builder);
        }

        /// <summary>
        /// 获取品种的批次库存信息
        /// </summary>
        private void GetBatchStockNum(string goocode) {

            // Stock rows for the current product are already loaded, so the fetch runs once per
            // session until adt_store is reset.
            if (adt_store != null && adt_store.Rows.Count > 0)
            {//有数据，说明已经从网络获取过数据了
                return;
            }

            // An empty code means no product is in progress; ShowNum passes an empty lastGooCode
            // after a reset.
            if (string.IsNullOrEmpty(goocode)) { return; }

            // The ERP request runs on a worker thread; ShowNum is then called from that thread and
            // moves only the adapter assignment onto the UI thread.
            new Thread(() => {
                menu.ShowMessage("正在获取数据");
                if (!IsLogin(menu))
                {
                    return;
                }

                menu.ShowMessage("正在获取批次信息,请稍后...");
                DataTable dt_batch;
                // ERPGet.GetBatchStockNum returns "OK" on success and otherwise the message shown
                // to the user; dt_batch is only used after "OK".
                string ret = ERPGet.GetBatchStockNum(goocode, out dt_batch);
                menu.HideMessage();
                if (ret != "OK")
                {
                    ShowAlter(this, ret, "提示：");
                    return;
                }

                if (dt_batch == null || dt_batch.Rows.Count == 0)
                {
                    ShowAlter(this, "查询的品种没有库存记录", "提示：");
                    return;
                }

                adt_store = dt_batch;
                //添加一个本次扫描数量显示列
                adt_store.Columns.Add("pdanum",typeof(int));
                ShowNum();

                return;
            }).Start();
        }

        /// <summary>
        /// Recomputes the totals from checkone, resets the session when nothing is counted,
        /// requests batch stock, merges the counted quantities into adt_store and rebinds the list.
        /// It is called after every insert, delete and upload, from both the UI thread and worker
        /// threads.
        /// </summary>
        private void ShowNum() {
            //扫描总数量
            string allnum = SqliteHelper.ExecuteScalar("select SUM(num) from checkone", new string[] { });
            //扫描总的件数
            string allpiece = SqliteHelper.ExecuteScalar("select SUM(piece) from checkone", new string[] { });
            //获取盘点品种
            string pcode = SqliteHelper.ExecuteScalar("select code from checkone limit 1", new string[] { });
            //品种牌号
            string goono = SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + pcode });

            decimal ld_allnum;
            // SUM over an empty table yields no value, TryParse fails and the total stays 0.
            decimal.TryParse(allnum, out ld_allnum);
            decimal ld_allpiece;
            decimal.TryParse(allpiece, out ld_allpiece);

            // A zero total means no product is in progress: the product lock is released and the
            // stock table is emptied so the next product fetches its own.
            if(ld_allnum == 0) { lastGooCode = "";adt_store = new DataTable(); }
            this.UIText(txt_piece, ld_allpiece.ToString("0.##"));
            this.UIText(txt_num, ld_allnum.ToString("0.##"));
            this.UIText(txt_goono, goono);

            // Returns at once when the code is empty or stock rows are already present.
            GetBatchStockNum(lastGooCode);

            if (adt_store != null)
            {
                //待合并的数据
                DataTable dtmerge = SqliteHelper.ExecuteDataTable("select * from checkone", new string[] { });

                // Becomes true as soon as any stock row matches a scanned row; it decides whether
                // a synthetic row is added afterwards.
                bool IsAddAtr = false;//是否已新增列
                foreach (DataRow dr in adt_store.Rows)
                {
                    //库存中的数据为品种+库位+批次号
                    string goo_code1 = gydatatable.of_GetData(dr, "goo_code", "");
                    string txt_location1 = gydatatable.of_GetData(dr, "location", "");
                    string txt_badtchseq1 = gydatatable.of_GetData(dr, "batchseq", "");
                    // Stock rows with no location or location "0" are skipped, so they never
                    // receive a pdanum value.
                    if (string.IsNullOrEmpty(txt_location1) || txt_location1 == "0") { continue; }

                    //查找扫描的数据与库存数据相同的行
                    foreach (DataRow adatarow in dtmerge.Rows)
                    {
                        string goo_code2 = gydatatable.of_GetData(adatarow,"code","");
                        string txt_location2 = gydatatable.of_GetData(adatarow, "location", "");
                        string txt_badtchseq2 = gydatatable.of_GetData(adatarow, "batchseq", "");
                        // A stock row matches on product code, location and batch together.
                        if (goo_code1 == goo_code2 && txt_location1 == txt_location2 && txt_badtchseq1 == txt_badtchseq2)
                        {
                            int batchnum = 0;//统计选中批次的件数 =>复盘
                            //查找扫描的数据与库存数据相同的数据集=》复盘
                            DataRow[] rows = dtmerge.Select("location='" + txt_location1.Replace("'", "''") + "' and batchseq='" + (txt_badtchseq1 ?? "").Replace("'", "''") + "'");
                            foreach (DataRow drr in rows)
                            {
                                string num = gydatatable.of_GetData(drr, "num", "");
                                int ln_num;
                                if (int.TryParse(num, out ln_num))
                                {
                                    batchnum += ln_num;
                                }
                            }
                            IsAddAtr = true;
                            dr["pdanum"] = batchnum;
                            // One matching scanned row is enough, since the filter above already
                            // summed all rows with that key.
                            break;
                        }
                    }
                }

                //跟库存无任何交集的记录，新增一行，此类数据极大可能为调拨进来的数据库存没有
                if (!IsAddAtr && dtmerge.Rows.Count > 0)
                {
                    DataRow newrow = adt_store.NewRow();

                    int pdanum = 0;//本次扫描记录
                    string goo_code = "";
                    string location = "";
                    string batchseq = "";
                    string validdate = "";
                    foreach (DataRow adatarow in dtmerge.Rows)
                    {
                        goo_code = gydatatable.of_GetData(adatarow, "code", "");
                        location = gydatatable.of_GetData(adatarow, "location", "");
                        batchseq = gydatatable.of_GetData(adatarow, "batchseq", "");
                        validdate = gydatatable.of_GetData(adatarow, "validdate", "");
                        string num = gydatatable.of_GetData(adatarow, "num", "");
                        int ln_num;
                        if (int.TryParse(num, out ln_num))
                        {
                            pdanum += ln_num;
                        }
                    }

                    // An 8-character expiry gets dashes after the fourth and sixth characters:
                    // "12345678" becomes "1234-56-78"; other lengths leave the column unset.
                    if (!string.IsNullOrEmpty(validdate) && validdate.Length == 8)
                    {
                        validdate = validdate.Substring(0, 4) + "-" + validdate.Substring(4, 2) + "-" + validdate.Substring(6);
                        newrow["validdate"] = validdate;
                    }

                    newrow["pdanum"] = pdanum;
                    newrow["goo_code"] = goo_code;
                    // goono is the product number looked up at the start of this method.
                    newrow["goo_no"] = goono;
                    newrow["goo_name"] = "";
                    newrow["spec"] = "";
                    newrow["content"] = "";
                    newrow["specnum"] = "0";
                    newrow["stoname"] = "0";
                    newrow["batchseq"] = batchseq;
                    newrow["location"] = location;
                    newrow["notinnum"] = "0";
                    newrow["stocknum"] = "0";
                    newrow["notconfirmnum"] = "0";

                    // Inserted at position 0 so the unmatched quantity appears first in the list.
                    adt_store.Rows.InsertAt(newrow,0);
                }
            }
            else {
                // A null adt_store is replaced so the adapter always receives a table.
                adt_store = new DataTable();
            }

            this.RunOnUiThread(() =>
            {
                // The adapter is rebuilt on the UI thread because ShowNum may run on a worker
                // thread.
                list_store.Adapter = new CheckOneAdapter(this, adt_store);
            });
        }

        /// <summary>
        /// 选择仓库的事件，当仓库需要管理库位的时候，显示库位输入框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Reset first so the placeholder and stores without a location requirement both end up
            // not needing a location.
            IsMustLocation = false;

            string selstorname = sp_store.SelectedItem?.ToString();

            // The placeholder entry hides the location row and stores nothing as the default.
            if (selstorname == "请选择")
            {
                //不是函数调用，而是请选择仓库
                this.UIVisibility(outone_lay_location, Android.Views.ViewStates.Gone);
                return;
            }

            // The store code is looked up by display name, then its needlocation flag by code.
            string ls_storcode = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + selstorname });
            string ll_lohave = SqliteHelper.ExecuteScalar("select needlocation from store where sto_code=@code", new string[] { "@code=" + ls_storcode });

            if (!string.IsNullOrEmpty(ll_lohave))
            {
                // Normalizes the flag, so " y " and "Y" both switch on location mode.
                ll_lohave = ll_lohave.Trim().ToUpper();
            }

            if (ll_lohave == "Y")
            {
                IsMustLocation = true;
                // Focus is requested after a 200 ms delay, once the location row has been made
                // visible.
                outone_edit_location.PostDelayed(()=> {
                    outone_edit_location.RequestFocus();
                },200);
                this.UIVisibility(outone_lay_location, Android.Views.ViewStates.Visible);
            }
            else
            {
                this.UIVisibility(outone_lay_location, Android.Views.ViewStates.Gone);
            }

            // Clears the location confirmed for the previous store so it is not applied to the new
            // one.
            outone_txt_location.Text = "";

            // Saved so OnCreate can preselect this store next time.
            MysysSet.of_SetMySysSet("checkone", "defaultstor", selstorname, "");
        }

        /// <summary>
        /// 扫描库位码
        /// </summary>
        /// <param name="scantext">二维码内容</param>
        private void ScanLocation(string scantext = "")
        {
            // A scanned value is written into the edit field first, so typed and scanned locations
            // follow the same path.
            if (!string.IsNullOrEmpty(scantext))
            {
                outone_edit_location.Text = scantext;
            }

            if (outone_edit_location.Text.Trim() == "") { return; }

            string location = outone_edit_location.Text.Trim();
            // The input is cleared before validation, so the field is empty for the next scan
            // whatever the result.
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";

            Tools.HideKeyboard(this);

            //读取库位码
            if (!ReadQRCode.ReadLocation(location))
            {
                MP3Sound(false);
                ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                return;
            }

            MP3Sound(true);
            // Only a validated location reaches outone_txt_location, which ScanOne reads as the
            // current location.
            outone_txt_location.Text = location;

            // Focus returns to the product field, ready for the first product scan at this
            // location.
            txt_sarch.RequestFocus();
        }

        /// <summary>
        /// 扫描二维码
        /// </summary>
        /// <param name="scantext">二维码内容</param>
        private void ScanOne(string scantext = "")
        {
            // Text from the camera or the broadcast receiver is placed in the field, then
            // processed like typed input.
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }

            //先检查有无设置需要输入库位
            if (IsMustLocation && outone_txt_location.Text == "")
            {

                //解析二维码
                if (txt_sarch.Text.Length < 20)
                {
                    //长度较短说明是手工输入一个库位进来
                    string tmp = txt_sarch.Text.Trim();
                    // While a location is still required, text shorter than 20 characters is taken
                    // as a location and sent to ScanLocation; longer text is treated as a product
                    // label and rejected.
                    txt_sarch.Text = "";//清空方式
                    ScanLocation(tmp);
                    return;
                }

                // Failure sound followed by a prompt to scan the location first.
                MP3Sound(false);
                ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码", "提示：");
                //扫描框失效,直接切换至库位框
                outone_txt_location.RequestFocus();
                return;
            }

            if (txt_sarch.Text.Trim() != "")
            {
                string barcode = txt_sarch.Text.Trim();
                // The field is cleared before parsing so a failed scan does not leave stale text
                // for the next Enter.
                txt_sarch.Text = "";//清空方式
                //解析二维码
                Hashtable ht = new Hashtable();
                // ReadQRCode.ReadGoods fills ht with the label fields; a non-empty ErrStr marks
                // failure.
                ReadQRCode.ReadGoods(barcode, out ht);

                if (ReadQRCode.ErrStr != "")
                {
                    this.RunOnUiThread(() =>
                    {
                        this.UIVisibility(iv_pwdClear, ViewStates.Invisible);
                    });
                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                    return;
                }

                // The ?. operator leaves missing keys as null instead of throwing.
                string id = ht["id"]?.ToString();
                string code = ht["code"]?.ToString();
                string num = ht["num"]?.ToString();
                string seq = ht["seq"]?.ToString();
                string batchseq = ht["batchseq"]?.ToString();
                string validdate = ht["validdate"]?.ToString();
                string specnum = ht["specnum"]?.ToString();

                // code, num and seq are required; id, batchseq and validdate may be absent and are
                // stored as they are.
                if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(num) && !string.IsNullOrEmpty(seq))
                {

                    // A session counts one product only; a label for another product is refused
                    // until the rows are uploaded or deleted.
                    if (!string.IsNullOrEmpty(lastGooCode) && lastGooCode != code)
                    {//和前一次扫描的产品不一致，不允许录入
                        //提示有盘点数据未盘完
                        this.RunOnUiThread(() =>
                        {
                            this.UIVisibility(iv_pwdClear, ViewStates.Invisible);
                        });
                        MP3Sound(false);
                        txt_sarch.RequestFocus();
                        // The product number and name of the product in progress are shown in the
                        // refusal message.
                        string goono = SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + lastGooCode });
                        string gooname = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@goo_code", new string[] { "@goo_code=" + lastGooCode });

                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("未盘完提示：");
                        builder.SetMessage(
                           string.Format(
                            "当前有未完成的品种【{0}】【{1}】" +
                            "\r\n请继续盘完此品种,否则请删除复盘记录以开始新的复盘." +
                            "", goono, gooname)
                           );
                        builder.SetNegativeButton("确定", delegate { txt_sarch.RequestFocus(); });
                        builder.SetCancelable(false);
                        UIBuilderShow(this, builder);
                        return;
                    }

                    //查看复盘表里面有没有已经扫描过的此件标
                    int count = SqliteHelper.ExecuteScalarNum("select count(*) from checkone where id=@id and seq=@seq", new string[] { "@id=" + id, "@seq=" + seq });
                    if (count > 0)
                    {
                        //已扫描过的二维码
                        this.RunOnUiThread(() =>
                        {
                            this.UIVisibility(iv_pwdClear, ViewStates.Invisible);
                        });
                        MP3Sound(false);
                        ShowAlter(this, "此二维码已经扫描,不能重复扫描", "提示：");
                        return;
                    }

                    Sqlite_create_sql sql = new Sqlite_create_sql("checkone");
                    sql.of_AddCol("id", id);
                    sql.of_AddCol("code", code);
                    sql.of_AddCol("num", num);
                    // Each scanned label is one whole piece, while manual rows store a fraction of
                    // a package.
                    sql.of_AddCol("piece", 1);
                    sql.of_AddCol("seq", seq);
                    // Empty when the warehouse needs no location.
                    sql.of_AddCol("location", outone_txt_location.Text);
                    sql.of_AddCol("batchseq", batchseq);
                    sql.of_AddCol("validdate", validdate);
                    sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // isadd N marks a row that already has a printed label.
                    sql.of_AddCol("isadd", "N");
                    sql.of_execute();

                    if (lastGooCode != "" && lastGooCode != code) {
                        outone_txt_location.Text = "";
                    }
                    // Locks the session to this product; ShowNum uses it to fetch batch stock on
                    // the first scan.
                    lastGooCode = code;

                    ShowNum();
                    MP3Sound(true);
                    this.RunOnUiThread(() =>
                    {
                        this.UIVisibility(iv_pwdClear, ViewStates.Invisible);
                    });
                    return;
                }

                // Reached when parsing reported no error but code, num or seq was missing.
                this.RunOnUiThread(() =>
                {
                    this.UIVisibility(iv_pwdClear, ViewStates.Invisible);
                });
                Tools.HideKeyboard(this);
                txt_sarch.RequestFocus();
                MP3Sound(false);
                ShowAlter(this, "扫描的二维码格式不正确,请重新扫描", "提示：");
                txt_sarch.RequestFocus();
            }
            else
            {
                // Enter on an empty field only hides the clear icon and the keyboard.
                this.RunOnUiThread(() =>
                {
                    this.UIVisibility(iv_pwdClear, ViewStates.Invisible);
                });
                Tools.HideKeyboard(this);
            }
        }
        
        /// <summary>
        /// 提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_submit_Click(object sender, EventArgs e)
        {
            // Nothing is uploaded while checkone is empty.
            int noupload = SqliteHelper.ExecuteScalarNum("select count(*) from checkone", new string[] { });
            if (noupload <= 0)
            {
                MP3Sound(false);
                ShowAlter(this, "没有需要上传的数据", "提示：");
                Tools.HideKeyboard(this);
                return;
            }

            // The store sent with the upload is the code of the warehouse currently selected in
            // the spinner.
            string selstorname = sp_store.SelectedItem?.ToString();
            string ls_store = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + selstorname });
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("提示：");
            builder.SetMessage("是否确定已扫完当前品种？");
            // Uploading starts only through the dialog's confirm button.
            builder.SetNegativeButton("上传", delegate {
                UpLoadOne(ls_store);
            });
            UIBuilderShow(this, builder);
        }

        /// <summary>
        /// Uploads on a worker thread after a login check. On success, rows entered by hand are
        /// sent to PrientQrCode, which clears the table when printing finishes; otherwise the table
        /// is cleared here.
        /// </summary>
        private void UpLoadOne(string store) {
            new Thread(() =>
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage("正在上传,请稍后...");
                // ErpSend.SendCheckOne reports success as a bool and leaves its message in
                // ErpSend.Msg.
                if (ErpSend.SendCheckOne(store))
                {
                    // Called before any deletion, so the list still shows the uploaded quantities.
                    this.ShowNum();
                    // Rows with isadd Y have no label yet and must be printed.
                    int msg_num = SqliteHelper.ExecuteScalarNum("select count(*) from checkone where isadd='Y'", new string[] { });
                    if (msg_num > 0)
                    {
                        // PrientQrCode starts its own thread and deletes checkone only after every
                        // label has printed.
                        PrientQrCode();
                    }
                    else {//清空当前盘点数据
                        SqliteHelper.ExecuteNonQuery("delete from checkone", new string[] { });
                        this.UIText(outone_txt_location, "");
                        adt_store = new DataTable();
                        ShowNum();
                    }

                }
                // The ERP message is shown after both success and failure.
                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();
            }).Start();
        }

        /// <summary>
        /// 打印二维码
        /// </summary>
        private void PrientQrCode()
        {
            // Reads only rows entered by hand, with the product's spec count attached through a
            // subquery.
            DataTable adt_main = SqliteHelper.ExecuteDataTable("select id,code as goo_code,num,seq,location,batchseq,validdate,isadd,(select specnum from goodsno where goo_code=checkone.code) as specnum from checkone where isadd='Y'", new string[] { });
            //取得本地打印数据
            if (adt_main == null || adt_main.Rows.Count == 0)
            {
                ShowAlter(this, "没有需要重新打印的数据", "提示：");
                return;
            }

            // Address and name of the configured Bluetooth printer.
            string defaultaddress = ErpPrint.DefaulBluetoothAddress;
            string lastName = ErpPrint.DefaultBluetoothName;

            if (string.IsNullOrEmpty(defaultaddress))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示");
                builder.SetMessage("未配置蓝牙打印机。\n点击确定返回主页");
                builder.SetNegativeButton("确定", delegate
                {
                    (this).StartActivity(new Intent(this, typeof(MainActivity)));
                    Finish();
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            }

            // A null default adapter means the device has no Bluetooth, and printing stops.
            ErpPrint.localAdapter = BluetoothAdapter.DefaultAdapter;
            if (ErpPrint.localAdapter == null)
            {
                menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }

            // Bluetooth and printing run on a worker thread so the waits below do not block the
            // UI.
            new Thread(() => {
                menu.ShowMessage(string.Format("正在连接打印机{0},请稍后...", lastName));
                //本地蓝牙功能为关时，先打开本地蓝牙
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    ErpPrint.localAdapter.Enable();
                    // Polls every 100 ms, at most 50 times, so it waits about 5 seconds for
                    // Bluetooth to switch on.
                    for (int i = 0; i < 50 && !ErpPrint.localAdapter.IsEnabled; i++)
                    {
                        Thread.Sleep(100);
                    }
                }

                //若打开后，还是没打开，说明可能不能打开蓝牙，提示返回
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    menu.HideMessage();
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("提示");
                    builder.SetMessage(string.Format("无法打开蓝牙,打印机:{0}\r\n点击确定返回主页", lastName));
                    builder.SetNegativeButton("确定", delegate
                    {
                        (this).StartActivity(new Intent(this, typeof(MainActivity)));
                        Finish();
                    });
                    builder.SetCancelable(false);
                    UIBuilderShow(this, builder);
                    return;
                }

                // One label is printed per manual row, with a connect and a disconnect for each.
                foreach (DataRow drow in adt_main.Rows)
                {
                    string isadd = gydatatable.of_GetData(drow, "isadd", "");
                    string id = gydatatable.of_GetData(drow, "id", "");//对应采购明细ID
                    string goo_code = gydatatable.of_GetData(drow, "goo_code", "");
                    string num = gydatatable.of_GetData(drow, "num", "");
                    string seq = gydatatable.of_GetData(drow, "seq", "");
                    string batchseq = gydatatable.of_GetData(drow, "batchseq", "");
                    string validdate = gydatatable.of_GetData(drow, "validdate", "");
                    string specnum = gydatatable.of_GetData(drow, "specnum", "");

                    if (isadd != "Y")
                    { continue; }

                    //生成二维码内容
                    string idatas = string.Format(
                              "id={0};code={1};num={2};seq={3};s={4};b={5};v={6};",
                              id,
                              goo_code,
                              num,
                              seq,
                              specnum,
                              batchseq,
                              validdate
                              );

                    //一件得到多少支
                    specnum = SqliteHelper.ExecuteScalar("select specnum from goodsno where goo_code=@code", new string[] { "@code=" + goo_code });
                    // The spec count is read again from goodsno for the tail-quantity check below.
                    decimal ld_specnum;
                    decimal.TryParse(specnum, out ld_specnum);

                    decimal ld_num;
                    decimal.TryParse(num, out ld_num);

                    menu.ShowMessage(string.Format("正在连接打印机{0}...", ErpPrint.DefaultBluetoothName));
                    // A new connection is opened for each label; a failed connect stops the loop
                    // and leaves the rows in place.
                    print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                    //连接打印机
                    if (!print.Connect())
                    {
                        menu.HideMessage();
                        ShowAlter(this, print.ErrMsg, "提示：");
                        return;
                    }

                    //重新打印，组织二维码数据
                    string content = string.Format("批次:{0} 有效期:{1}", batchseq, validdate);

                    string strsql = @"select goo_code,goo_no,goo_name,goo_unit,specnum,content 
                                    from goodsno where goo_code=@code";
                    DataTable adt_goodsno = new DataTable();
                    adt_goodsno = SqliteHelper.ExecuteDataTable(strsql, new string[] { "@code=" + goo_code });

                    string goo_code1 = adt_goodsno.Rows[0]["goo_name"]?.ToString();
                    string goo_code2 = adt_goodsno.Rows[0]["goo_code"]?.ToString();
                    string goo_no = adt_goodsno.Rows[0]["goo_no"]?.ToString();
                    string ls_specnum = adt_goodsno.Rows[0]["specnum"]?.ToString();
                    string ll_stockunit = adt_goodsno.Rows[0]["goo_unit"]?.ToString();
                    string Spec = adt_goodsno.Rows[0]["content"]?.ToString();
                    decimal ll_specnum;
                    decimal.TryParse(ls_specnum, out ll_specnum);

                    // Volume text: specnum 10, unit "box" and content "X" give "10/box X".
                    string ls_volume = ll_specnum.ToString("0.##") + "/" + ll_stockunit + " " + Spec;
                    Spec = content + " " + ls_volume;
                    print.drawInit(75, 50);
                    // Trims the name, collapses double spaces in one pass and turns full-width
                    // parentheses into ASCII ones before prefixing the product number.
                    goo_code1 = goo_code1.Trim();
                    goo_code1 = goo_code1.Replace("  ", " ");
                    goo_code1 = goo_code1.Replace("（", "(");
                    goo_code1 = goo_code1.Replace("）", ")");
                    string ls_goo_code1_bak = "";
                    goo_code1 = goo_no + " " + goo_code1;
                    // Under 24 as measured by Tools.StrLength, the text fits on the first line;
                    // otherwise the first 24 go there and the remainder replaces goo_no on the
                    // second line.
                    int indexs = Tools.StrLength(goo_code1);
                    if (indexs < 24)
                    {
                        print.drawText(goo_code1, 15, 15, 2);
                    }
                    else
                    {
                        string temp = Tools.StrLengthGB(goo_code1, 24);//截取前24个字符
                        // The remainder is found by removing the first-line text from the full
                        // string.
                        ls_goo_code1_bak = goo_code1.Replace(temp, "");
                        print.drawText(temp, 15, 15, 2);
                        goo_no = ls_goo_code1_bak;
                    }
                    print.drawText(goo_no, 15, 70, 2);
                    print.drawText(Spec, 15, 130, 1);
                    print.drawText("数量:" + ld_num.ToString("0.####"), 228, 200, 1);

                    // A quantity that differs from the spec count is marked as a tail: specnum 10
                    // with num 4 prints the tail marker.
                    if (ld_specnum != ld_num)
                    {
                        print.drawText("【尾数】", 218, 230, 1);
                    }

                    // The sequence number is printed, so negative numbers identify labels entered
                    // by hand.
                    print.drawText(seq, 265, 300, 1);

                    //左侧二维码
                    print.drawQRcode(idatas, 15, 170, 5);

                    //右侧二维码
                    print.drawQRcode(idatas, 350, 170, 5);

                    //开始打印
                    print.drawPrint();


                    //断开打印机
                    print.Disconnect();

                    // Pauses half a second between labels before connecting again.
                    Thread.Sleep(500);
                }
                menu.HideMessage();

                // Reached only when every label printed, since connection and Bluetooth failures
                // return earlier; the rows stay for a reprint through the menu until then.
                SqliteHelper.ExecuteNonQuery("delete from checkone", new string[] { });
                this.UIText(outone_txt_location, "");
                adt_store = new DataTable();
                ShowNum();

                return;
            }).Start();
        }
        
        /// <summary>
        /// 返回按键
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Back always leaves for the home screen and closes this activity; the base handler
            // still receives the key.
            if (keyCode == Keycode.Back)
            {//点击移动到首页
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is handled on key-down only, so the matching key-up does not trigger a second
            // navigation.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
