/*
 * Runs an opening stock-count (期初盘点) screen. The user picks a store and a goods category, searches
 * goods in the local SQLite goodsno table, and opens a count for the row at ai_position through
 * ManualOutOne. The hint overlay gathers the counted quantity and pack size, and
 * ERPGet.GetFirstCheck returns a batch, a validity date and a detail id. PrintQrcode then prints
 * QR labels over Bluetooth, and SaveToSqlite records the count in firstcheck with isup='N' until
 * Btn_submit_Click uploads it. Reprints share state between steps: RePrint, or the hint-submit
 * reprint button, fills re_printInfo. The print overlay then sets re_begin/re_end, which
 * PrintQrcode or PrintToERP reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using baseclass;
using System.Data;
using ZXing.Mobile;

namespace erp.print
{
    /// <summary>
    /// Registers the screen under the 期初盘点 label. Helpers such as ShowAlter, UIText, UIVisibility,
    /// MP3Sound, UIBuilderShow and IsLogin come from BaseActivity.
    /// </summary>
    [Activity(Label = "期初盘点")]
    public class FirstcheckActivity : BaseActivity
    {
        /// <summary>
        /// Title bar built in OnCreate with four menu entries. Background threads also use it to
        /// show and hide progress messages.
        /// </summary>
        private TitleBar menu = null;
        /// <summary>
        /// Search box; every text change reruns Search.
        /// </summary>
        private EditText txt_sarch = null;
        private Button btn_clear = null;
        private Button btn_submit = null;
        private TextView txt_totalpiect = null;
        private TextView txt_totalnum = null;
        /// <summary>
        /// Store spinner. Position 0 is the 请选择 placeholder, so store rows start at position 1.
        /// </summary>
        private Spinner sp_store = null;
        /// <summary>
        /// Category spinner. Position 0 is 请选择分类, which means no category filter in Search.
        /// </summary>
        private Spinner sp_storetype = null;
        private ListView list_main = null;

        /// <summary>
        /// Location row. Sp_store_ItemSelected shows it only for stores whose needlocation column
        /// is Y.
        /// </summary>
        private LinearLayout outone_lay_location = null;
        /// <summary>
        /// Holds the last location that passed ReadQRCode.ReadLocation. It stays empty after a
        /// failed scan or a store change, and that blocks counting when IsMustLocation is true.
        /// </summary>
        private TextView outone_txt_location = null;
        private EditText outone_edit_location = null;
        private ImageView outone_btn_scan_location = null;
        /// <summary>
        /// Set by Sp_store_ItemSelected. ManualOutOne and the hint submit refuse to count while it
        /// is true and no location has been accepted.
        /// </summary>
        private bool IsMustLocation = false;
        private string lastGooCode = "";

        /// <summary>
        /// Row index into adt_main that ManualOutOne and Firstcheck_hint_submit_Click read. It must
        /// point at a valid row of the current search result.
        /// </summary>
        public int ai_position = 0;
        /// <summary>
        /// Current search result with goo_code as primary key. Search replaces it, and the list
        /// adapter and long-click handler index into it by position.
        /// </summary>
        private DataTable adt_main = null;

        /// <summary>
        /// Overlay for entering counted quantity and pack size. ManualOutOne shows it; cancel and
        /// submit hide it.
        /// </summary>
        private RelativeLayout firstcheck_layer_main = null;
        private LinearLayout firstcheck_hint_layer = null;
        private EditText firstcheck_hint_totalnum = null;
        private EditText firstcheck_hint_unitnum = null;
        private TextView firstcheck_hint_title = null;
        private Button firstcheck_hint_cancel = null;
        private Button firstcheck_hint_submit = null;


        /// <summary>
        /// Overlay for choosing a reprint range. Its totalnum and unitnum fields hold the begin and
        /// end label numbers, not quantities.
        /// </summary>
        private RelativeLayout firstcheck_print_main = null;
        private LinearLayout firstcheck_print_layer = null;
        private EditText firstcheck_print_totalnum = null;
        private EditText firstcheck_print_unitnum = null;
        private TextView firstcheck_print_title = null;
        private Button firstcheck_print_cancel = null;
        private Button firstcheck_print_submit = null;

        /// <summary>
        /// Reprint job built by RePrint or by the reprint button in the hint-submit dialog.
        /// Firstcheck_print_submit_Click consumes it.
        /// </summary>
        private PrintInfo re_printInfo;
        /// <summary>
        /// One-based, inclusive label range chosen for a reprint. It stays at -1 until the print
        /// overlay is first confirmed. PrintQrcode and ERPGet.SendSharePint read it.
        /// </summary>
        private int re_begin = -1;
        private int re_end = -1;

        /// <summary>
        /// When true, a confirmed reprint goes to PrintToERP instead of Bluetooth. ManualOutOne
        /// resets it to false whenever it shows the duplicate dialog.
        /// </summary>
        private bool sharePrint = false;
        /// <summary>
        /// Printer connection created fresh for each job in PrintQrcode and used by PrientQrCode
        /// for every label.
        /// </summary>
        private MergePrint print;

        /// <summary>
        /// One print job: label content, quantities and, for new counts, the values SaveToSqlite
        /// stores.
        /// </summary>
        public struct PrintInfo
        {
            public string BatchSeq;
            public DateTime ValidDate;
            /// <summary>
            /// Number of labels: checkNum divided by specNum, rounded up.
            /// </summary>
            public int printNum;
            /// <summary>
            /// Units per full label (pack size).
            /// </summary>
            public int specNum;
            /// <summary>
            /// Total counted quantity.
            /// </summary>
            public int checkNum;
            public string GooName;
            public string GooNo;
            public string GooCode;
            public string Spec;
            /// <summary>
            /// True when the last label carries fewer than specNum units. PrintQrcode recomputes it
            /// for the last label.
            /// </summary>
            public bool printEnd;
            /// <summary>
            /// True for a new count, which is saved after printing (or after a failed connect).
            /// False for reprints, so no second row is written.
            /// </summary>
            public bool IsSave;
            public bool IsPrint;

            /// <summary>
            /// Counted quantity divided by pack size as a decimal; for example, 25/10 gives 2.5. It
            /// is only filled for new counts.
            /// </summary>
            public decimal piece;
            public string store;
            public string location;

            /// <summary>
            /// Detail id returned by the ERP. It is stored as the id column and is the starting id
            /// in label QR payloads.
            /// </summary>
            public int detailid;

        }

        /// <summary>
        /// Wires the whole screen: scanner broadcast, title menu, spinners, location input, search
        /// and the two overlays. The initial Search and ShowNum run before the search TextChanged
        /// handler is attached.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // 隐藏标题
            RequestWindowFeature(WindowFeatures.NoTitle);

            // Must run before any FindViewById below, because the views come from this layout.
            SetContentView(Resource.Layout.firstcheck);


            // Listens for decode broadcasts from the device's hardware scan engine. DeCodeReceiver
            // passes results to ScanLocation, so a hardware scan fills the location.
            Android.Content.IntentFilter aifilter_decode = new Android.Content.IntentFilter();
            aifilter_decode.AddAction("android.intent.ACTION_DECODE_DATA");
            aifilter_decode.AddAction("com.android.decodewedge.decode_action");
            aifilter_decode.AddCategory("com.android.decodewedge.decode_category");
            dereceiver = new DeCodeReceiver();
            this.RegisterReceiver(dereceiver, aifilter_decode);
            dereceiver.QrCodeResult = new DeCodeReceiver.QrCodeDelegate(ScanLocation);

            // The four entries map in order to Menu1_Click through Menu4_Click below.
            menu = new TitleBar(this, "期初盘点", new string[] { "返回首页", "删除未上传记录", "删除已上传记录", "刷新产品信息" });
            menu.Menu1_Click += (object o, EventArgs e) =>
            {
                //显示返回上一级菜单
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            // Deletes every count not yet uploaded, after confirmation.
            menu.Menu2_Click += (object o, EventArgs e) =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);//实例化AlertDialog
                alert.SetTitle("提示：");
                alert.SetMessage("确认删除未上传的记录吗?");
                alert.SetNegativeButton("确定", delegate
                {
                    // Counting first lets an empty table give its own message instead of a
                    // misleading success.
                    int ai_cnt = Convert.ToInt32(SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck where isup='N'"));
                    if (ai_cnt <= 0)
                    {
                        ShowAlter(this, "没有未上传单据");
                        return;
                    }
                    // A negative result from ExecuteNonQuery is treated as failure. Zero or more
                    // counts as success.
                    int ai_result = SqliteHelper.ExecuteNonQuery("delete from firstcheck where isup='N'");
                    if (ai_result < 0)
                    {
                        ShowAlter(this, "删除失败");
                        return;
                    }
                    // Refreshes the totals, because ShowNum sums only isup='N' rows and those were
                    // just removed.
                    ShowNum();
                    ShowAlter(this, "删除成功");
                });
                alert.SetNeutralButton("取消", delegate //设置取消按钮和点击事件监听器
                {
                });
                alert.SetCancelable(false);
                UIBuilderShow(this, alert);
            };
            // Deletes uploaded counts. No ShowNum is needed here, because the totals cover only
            // isup='N' rows.
            menu.Menu3_Click += (object o, EventArgs e) =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);//实例化AlertDialog
                alert.SetTitle("提示：");
                alert.SetMessage("确认删除已上传的记录吗?");
                alert.SetNegativeButton("确定", delegate
                {
                    int ai_cnt = Convert.ToInt32(SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck where isup='Y'"));
                    if (ai_cnt <= 0)
                    {
                        ShowAlter(this, "没有已上传单据");
                        return;
                    }
                    int ai_result = SqliteHelper.ExecuteNonQuery("delete from firstcheck where isup='Y'");
                    if (ai_result < 0)
                    {
                        ShowAlter(this, "删除失败");
                        return;
                    }
                    ShowAlter(this, "删除成功");
                });
                alert.SetNeutralButton("取消", delegate //设置取消按钮和点击事件监听器
                {
                });
                alert.SetCancelable(false);
                UIBuilderShow(this, alert);
            };
            // Calls BillUpdate.SyncGoodsNo(1000), then shows a progress message for a fixed two
            // seconds on a worker thread. It then clears the search box, which reruns Search
            // through its TextChanged handler.
            menu.Menu4_Click += (object o, EventArgs e) =>
            {
                BillUpdate.SyncGoodsNo(1000);
                new System.Threading.Thread(threaddatasignin).Start();
                void threaddatasignin()
                {
                    menu.ShowMessage("正在刷新,请稍后...");
                    Thread.Sleep(2000);
                    menu.HideMessage();
                    RunOnUiThread(() =>
                    {
                        txt_sarch.Text = "";
                        txt_sarch.RequestFocus();
                    });
                    ShowAlter(this, "已刷新产品信息");
                }
            };
            // Back on the title bar returns to MainActivity and closes this screen, like the
            // hardware Back key.
            menu.Back_Click += (object o, EventArgs e) =>
            {
                //显示返回上一级菜单
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };

            txt_sarch = FindViewById<EditText>(Resource.Id.firstcheck_txt_search);
            btn_clear = FindViewById<Button>(Resource.Id.firstcheck_btn_clear);
            btn_submit = FindViewById<Button>(Resource.Id.firstcheck_btn_submit);
            txt_totalpiect = FindViewById<TextView>(Resource.Id.firstcheck_txt_totalnum);
            txt_totalnum = FindViewById<TextView>(Resource.Id.firstcheck_txt_totalpiect);
            sp_store = FindViewById<Spinner>(Resource.Id.firstcheck_spinner_store01);
            sp_storetype = FindViewById<Spinner>(Resource.Id.firstcheck_spinner_store02);
            list_main = FindViewById<ListView>(Resource.Id.firstcheck_list_main);
            list_main.ItemLongClick += List_main_ItemLongClick;

            sp_store.KeyPress += (o, e) =>
            {
            };
            sp_storetype.KeyPress += (o, e) =>
            {
            };

            // Restores the last chosen store. li_sel is the row index plus 1 because 请选择 takes
            // spinner position 0; a default store at row index 2 selects position 3.
            var defaultsto = MysysSet.of_GetMySysSet("firstcheck", "defaultstor");
            int li_sel = -1;
            // Stores whose name contains 待检 are excluded from the spinner.
            DataTable ldt_sto = SqliteHelper.ExecuteDataTable("select sto_name from store where sto_name not like '%待检%'");
            List<string> ls_sto = new List<string>();
            ls_sto.Add("请选择");
            foreach (DataRow da in ldt_sto.Rows)
            {
                ls_sto.Add(da["sto_name"].ToString().Trim());
                if (da["sto_name"].ToString().Trim() == defaultsto)
                {
                    li_sel = ldt_sto.Rows.IndexOf(da) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, ls_sto.ToArray());
            // The handler is attached before SetSelection, so restoring the default store runs the
            // same logic as a manual choice, including the location rule and the category
            // preselect.
            sp_store.ItemSelected += Sp_store_ItemSelected;
            if (li_sel != -1)
            {
                sp_store.SetSelection(li_sel);
            }


            // Category names in goodfunc row order. Sp_store_ItemSelected relies on this order,
            // with the same +1 offset for the placeholder.
            DataTable ldt_storetype = SqliteHelper.ExecuteDataTable("select no,funname from goodfunc");
            List<string> ls_storepe = new List<string>();
            ls_storepe.Add("请选择分类");
            foreach (DataRow da in ldt_storetype.Rows)
            {
                ls_storepe.Add(da["funname"].ToString().Trim());
            }
            sp_storetype.Adapter = new SpinnerAdapter(this, ls_storepe.ToArray());
            sp_storetype.ItemSelected += Sp_storetype_ItemSelected;


            // ZXing needs the application context set before the camera scan button creates a
            // MobileBarcodeScanner.
            ZXing.Mobile.MobileBarcodeScanner.Initialize(this.Application);

            outone_lay_location = FindViewById<LinearLayout>(Resource.Id.firstcheck_lay_location);
            outone_txt_location = FindViewById<TextView>(Resource.Id.firstcheck_txt_location);
            outone_edit_location = FindViewById<EditText>(Resource.Id.firstcheck_edit_location);
            outone_btn_scan_location = FindViewById<ImageView>(Resource.Id.firstcheck_btn_scan_location);

            // Fires ScanLocation only when more than one character arrives in a single change, as
            // with pasted or injected scan text. Ordinary typing waits for Enter. The clear done
            // inside ScanLocation has AfterCount 0, so it does not re-enter.
            outone_edit_location.TextChanged += (o, e) =>
            {
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation();
                }
            };

            // Consumes Enter so it does not move focus, and treats it as "submit location". Other
            // keys pass through.
            outone_edit_location.KeyPress += (sender, e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanLocation();
                }
            };


            // Camera scan for the location. A null result means the user cancelled, and an empty
            // text is ignored.
            outone_btn_scan_location.Click += async (o, e) =>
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
                    ScanLocation(result.Text);
                }
            };



            // Fills the list and totals once before the search box's TextChanged handler is
            // attached.
            Search();
            ShowNum();
            txt_sarch.TextChanged += (o, e) =>
            {
                Search();
            };
            btn_submit.Click += Btn_submit_Click;
            // Clearing the text triggers TextChanged, so the list falls back to the unfiltered
            // first 10 goods.
            btn_clear.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };


            // Quantity overlay views.
            firstcheck_layer_main = FindViewById<RelativeLayout>(Resource.Id.firstcheck_layer_main);
            firstcheck_hint_layer = FindViewById<LinearLayout>(Resource.Id.firstcheck_hint_layer);
            firstcheck_hint_title = FindViewById<TextView>(Resource.Id.firstcheck_hint_txt_title);
            firstcheck_hint_totalnum = FindViewById<EditText>(Resource.Id.firstcheck_hint_txt_totalnum);
            firstcheck_hint_unitnum = FindViewById<EditText>(Resource.Id.firstcheck_hint_txt_unitnum);
            firstcheck_hint_cancel = FindViewById<Button>(Resource.Id.firstcheck_hint_btn_cancel);
            firstcheck_hint_submit = FindViewById<Button>(Resource.Id.firstcheck_hint_btn_submit);
            // An empty click handler makes the dimmed background consume taps, so they do not
            // reach the list underneath.
            firstcheck_layer_main.Click += (a, b) => { };
            firstcheck_hint_cancel.Click += (a, b) =>
            {
                Tools.HideKeyboard(this);
                this.UIVisibility(firstcheck_layer_main, ViewStates.Gone);
            };
            firstcheck_hint_submit.Click += Firstcheck_hint_submit_Click;

            // Reprint-range overlay views; the begin and end fields reuse totalnum/unitnum names.
            firstcheck_print_main = FindViewById<RelativeLayout>(Resource.Id.firstcheck_print_main);
            firstcheck_print_layer = FindViewById<LinearLayout>(Resource.Id.firstcheck_print_layer);
            firstcheck_print_title = FindViewById<TextView>(Resource.Id.firstcheck_print_title);
            firstcheck_print_totalnum = FindViewById<EditText>(Resource.Id.firstcheck_print_begin);
            firstcheck_print_unitnum = FindViewById<EditText>(Resource.Id.firstcheck_print_end);
            firstcheck_print_cancel = FindViewById<Button>(Resource.Id.firstcheck_print_btn_cancel);
            firstcheck_print_submit = FindViewById<Button>(Resource.Id.firstcheck_print_btn_submit);
            // Same tap-absorbing purpose as firstcheck_layer_main.
            firstcheck_print_main.Click += (a, b) => { };
            firstcheck_print_cancel.Click += (a, b) =>
            {
                Tools.HideKeyboard(this);
                this.UIVisibility(firstcheck_print_main, ViewStates.Gone);
            };
            firstcheck_print_submit.Click += Firstcheck_print_submit_Click;

        }

        /// <summary>
        /// Long-press on a list row offers one action, viewing the goods' photos. It passes the
        /// row's trimmed code and name to GoodsPhotoActivity. e.Position indexes adt_main directly,
        /// so the list must be built from the same table.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            var row = adt_main.Rows[e.Position];
            string ls_goocode = row["goo_code"]?.ToString();
            string ls_gooname = row["goo_name"]?.ToString();
            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new AlertDialog.Builder(this);
            string[] players = new string[] { "查看图片" };
            alertDialog = builder.SetIcon(Resource.Drawable.ic_launcher).
                SetTitle("").SetItems(players, delegate (object _o, DialogClickEventArgs _e)
                {
                    // There is only one item, so any choice opens the photo screen.
                    string args = players[_e.Which];
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("goocode", ls_goocode.Trim());
                    bundle.PutString("gooname", ls_gooname.Trim());
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(GoodsPhotoActivity));
                    StartActivity(intent);
                }).Create();
            RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }


        protected override void OnPause()
        {
            base.OnPause();
        }


        /// <summary>
        /// Lays out and prints one 75×50 label on the connected printer. The spec text is prefixed
        /// with batch and validity date (yyyyMMdd). The name is trimmed, one round of double spaces
        /// is collapsed, full-width parentheses become ASCII, and goono is put in front. If the
        /// Tools.StrLength width is under 24, the name goes on the first line and goono on the
        /// second. Otherwise the first 24 width units go on line one and the rest replaces goono on
        /// line two.
        /// </summary>
        private void PrientQrCode(string content, string gooname, string goono, string qrcode, PrintInfo info, int print_num, int num, bool printend)
        {
            var strs = string.Format("批次:{0} 有效期:{1}", info.BatchSeq, info.ValidDate.ToString("yyyyMMdd"));
            content = strs + " " + content;
            print.drawInit(75, 50);

            gooname = gooname.Trim();
            gooname = gooname.Replace("  ", " ");
            gooname = gooname.Replace("（", "(");
            gooname = gooname.Replace("）", ")");
            var str01 = "";
            gooname = goono + " " + gooname;
            var ll_len = Tools.StrLength(gooname);
            if (ll_len < 24)
            {
                print.drawText(gooname, 15, 15);
            }
            else
            {
                var str = Tools.StrLengthGB(gooname, 24);
                // Replace removes every occurrence of the first-line text, not only the leading
                // one, to form the second line.
                str01 = gooname.Replace(str, "");
                print.drawText(str, 15, 15);
                goono = str01;
            }
            print.drawText(goono, 15, 70);
            // The content line uses the extra drawText argument 1, like the quantity and sequence
            // lines.
            print.drawText(content, 15, 130, 1);
            print.drawText("数量:" + num.ToString(), 228, 200, 1);
            // 【尾数】 marks the partial last label.
            if (printend)
            {
                print.drawText("【尾数】", 218, 230, 1);
            }
            print.drawText(print_num.ToString(), 265, 300, 1);
            // The same QR payload is drawn twice, at the left and right of the label.
            print.drawQRcode(qrcode, 15, 170, 5);
            print.drawQRcode(qrcode, 350, 170, 5);
            print.drawPrint();
            // Waits one second after each label before the caller sends the next.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Search(string scantext = "")
        {
            adt_main = new DataTable();
            var sql = txt_sarch.Text.Trim();
            // Single quotes are stripped because the GetFilter fragments are concatenated into the
            // SQL, not bound as parameters.
            sql = sql.Replace("'", "");
            string str = "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno ";
            var dasf = sp_storetype.SelectedItem?.ToString();
            var typecode = "";
            // Turns the selected category name into its goodfunc code. The placeholder leaves
            // typecode empty, so no category filter is applied.
            if (dasf != "请选择分类") {
                typecode = SqliteHelper.ExecuteScalar("select no from goodfunc where funname=@funname", "@funname=" + dasf);
            }
           
            string[] args = new string[0];
            if (!string.IsNullOrEmpty(typecode)) {
                str += " where goodfunc=@goodfunc ";
                args = new string[] { "@goodfunc=" + typecode };
            }
            else
            {
                // 1=1 gives both branches a where clause, so the text filter can always append
                // "and ...".
                str += " where 1=1 ";
            }
            if (!string.IsNullOrEmpty(sql))
            {
                List<string> ls_col = new List<string>();
                ls_col.Add("goo_name");
                ls_col.Add("goo_no");
                // Builds two filter fragments over goo_name and goo_no from the search text. Each
                // is used in its own query below.
                gydatatable.GetFilter(ls_col, sql, out string sql_order, out string where);

                var sql1 = str + " and " + where + " limit 30 ";
                var sql2 = str + " and " + sql_order + " limit 30 ";

                DataTable dt = new DataTable(),dt1 = new DataTable();
                dt = SqliteHelper.ExecuteDataTable(sql1, args);
                if (dt != null)
                {
                    // No rows from the first query means the second query's rows are used as they
                    // are.
                    if (dt.Rows.Count == 0)
                    {
                        dt = SqliteHelper.ExecuteDataTable(sql2, args);
                    }
                    else if (dt.Rows.Count <20)
                    {
                        dt1 = SqliteHelper.ExecuteDataTable(sql2, args);
                        if (dt1 != null) {
                            foreach (DataRow dr in dt1.Rows)
                            {
                                var dt_se = dt.Select("goo_code='" + dr["goo_code"]?.ToString() + "'");
                                if (dt_se.Length == 0)
                                {
                                    DataRow dm = dt.NewRow();
                                    dm["goo_code"] = dr["goo_code"];
                                    dm["goo_no"] = dr["goo_no"];
                                    dm["goo_name"] = dr["goo_name"];
                                    dm["goo_unit"] = dr["goo_unit"];
                                    dm["specnum"] = dr["specnum"];
                                    dm["content"] = dr["content"];
                                    dt.Rows.Add(dm);
                                }
                            }
                        }
                    }
                }
                adt_main = dt;
            }
            else
            {
                // Without search text, only the first 10 goods (filtered by category, if any) are
                // listed.
                str += " limit 10 ";
                adt_main = SqliteHelper.ExecuteDataTable(str, args);
            }

            // A null table means the query failed. The SQL error and statement are shown, and the
            // list is not rebound.
            if (adt_main == null)
            {
                ShowAlter(this, "查询出错:" + SqliteHelper.SqlErr + str);
                return;
            }

            try
            {
                // goo_code becomes the primary key. Setting it throws if the result holds
                // duplicate codes, and the catch then reports an error without rebinding the list.
                adt_main.PrimaryKey = new DataColumn[] { adt_main.Columns["goo_code"] };
            }
            catch
            {
                ShowAlter(this, "设置主键出错:" + SqliteHelper.SqlErr + str);
                return;
            }


            list_main.Adapter = new FirstcheckAdapter(this, adt_main);

        }


        /// <summary>
        /// 选择库位
        /// </summary>
        /// <param name="scantext"></param>
        private void ScanLocation(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                // A passed-in scan result is copied into the edit box, so every source goes
                // through the same trimming and validation.
                outone_edit_location.Text = scantext;
            }
            if (outone_edit_location.Text.Trim() == "")
            {
                return;
            }
            string str = outone_edit_location.Text.Trim();
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";
            Tools.HideKeyboard(this);
            // On failure, ReadQRCode.ErrStr explains why, and an error sound plays.
            if (!ReadQRCode.ReadLocation(str))
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, ReadQRCode.ErrStr);
                return;
            }
            MP3Sound(true);
            outone_txt_location.Text = str;
            txt_sarch.RequestFocus();
        }

        /// <summary>
        /// 显示数量
        /// </summary>
        private void ShowNum()
        {
            string totalnum = SqliteHelper.ExecuteScalar("select ifnull(sum(num),0) from firstcheck where isup='N'");
            string totalpiece = SqliteHelper.ExecuteScalar("select ifnull(sum(piece),0) from firstcheck where isup='N'");
            // An unparsable piece total falls back to 0.
            decimal.TryParse(totalpiece, out decimal ldc_piece);
            UIText(this.txt_totalnum, totalnum);
            UIText(this.txt_totalpiect, ldc_piece.ToString("0.##"));

        }

        /// <summary>
        ///选择仓库后查询
        /// </summary>
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Reset first, so switching from a location-managed store to the placeholder or to
            // another store does not keep the requirement.
            IsMustLocation = false;
            string cbn_store = sp_store.SelectedItem?.ToString();
            if (cbn_store == "请选择")
            {
                UIVisibility(outone_lay_location, ViewStates.Gone);
                return;
            }
            string stoCode = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + cbn_store);

            string li_needlocation = SqliteHelper.ExecuteScalar("select needlocation from store where sto_code=@code", "@code=" + stoCode);
            if (!string.IsNullOrEmpty(li_needlocation))
            {
                // The flag is compared after trimming and upper-casing, so y, Y and " Y" all
                // require a location.
                li_needlocation = li_needlocation.Trim().ToUpper();
            }
            if (li_needlocation == "Y")
            {
                IsMustLocation = true;
                // Focus is requested after a 200 ms delay, once the location row has been made
                // visible.
                outone_edit_location.PostDelayed(() =>
                {
                    outone_edit_location.RequestFocus();
                }, 200);
                UIVisibility(outone_lay_location, ViewStates.Visible);
            }
            else
            {
                UIVisibility(outone_lay_location, ViewStates.Gone);
            }
            // Clears any previous store's location so it cannot be counted against the new store.
            outone_txt_location.Text = "";

            //根据仓库查询类别
            var typecode = SqliteHelper.ExecuteScalar("select storetype from store where sto_code=@code", "@code=" + stoCode);
            if (!string.IsNullOrEmpty(typecode))
            {
                int ll_sel = -1;
                DataTable ldt_storetype = SqliteHelper.ExecuteDataTable("select no,funname from goodfunc");
                foreach (DataRow da in ldt_storetype.Rows)
                {
                    if (da["no"].ToString().Trim() == typecode)
                    {
                        // +1 skips the 请选择分类 placeholder, matching the order in which OnCreate
                        // filled the spinner. Changing the selection triggers
                        // Sp_storetype_ItemSelected and a new Search.
                        ll_sel = ldt_storetype.Rows.IndexOf(da) + 1;
                    }
                }
                if (ll_sel != -1)
                {
                    sp_storetype.SetSelection(ll_sel);
                }
            }
            // Only real store choices are saved, because the placeholder returned earlier.
            MysysSet.of_SetMySysSet("firstcheck", "defaultstor", cbn_store);
        }

        /// <summary>
        /// 分类查询
        /// </summary>
        private void Sp_storetype_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Starts a count for the row at ai_position. It requires a store, a location when the
        /// store needs one, and a goods code. If firstcheck already has a row for this goods, no
        /// new count is allowed; the user may reprint to Bluetooth, or to a shared printer once all
        /// that goods' rows are uploaded. Otherwise it opens the quantity overlay with the pack
        /// size filled in.
        /// </summary>
        public void ManualOutOne()
        {
            var cbn_store = sp_store.SelectedItem?.ToString();
            var sto_code = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + cbn_store);
            if (cbn_store == "请选择")
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "请选择盘点仓库");
                outone_txt_location.RequestFocus();
                return;
            }

            if (IsMustLocation && outone_txt_location.Text == "")
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码");
                outone_txt_location.RequestFocus();
                return;
            }

            var row = adt_main.Rows[ai_position];
            string gooname = row["goo_name"]?.ToString();
            string goocode = row["goo_code"]?.ToString();
            string lsspecnum = row["specnum"]?.ToString();
            // A missing or non-numeric specnum becomes 0.
            decimal.TryParse(lsspecnum, out decimal li_specnum);
            if (string.IsNullOrEmpty(goocode))
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "未取到商品信息,\n请重新选择盘点商品");
                outone_txt_location.RequestFocus();
                return;
            }

            // Any existing row for this goods, uploaded or not, blocks a second count.
            var ldthad = SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
            if (ldthad > 0)
            {
                sharePrint = false;
                AlertDialog.Builder alert = new AlertDialog.Builder(this);//实例化AlertDialog
                alert.SetTitle("提示");
                alert.SetMessage("该品种已经盘点，不能重复盘点。");

                alert.SetNegativeButton("重新打印", delegate
                {
                    RePrint(row, goocode, li_specnum, gooname);
                });
                alert.SetPositiveButton("交给共享打印机打印", delegate
                {
                  // Shared printing requires that no row for this goods is still isup='N'.
                  var isup=  SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck where isup='N' and goo_code=@goo_code", "@goo_code=" + goocode);
                    if (isup > 0)
                    {
                        ShowAlter(this, "需要先上传才能交给共享打印机打印");
                        return;
                    }
                    sharePrint = true;
                    RePrint(row, goocode, li_specnum, gooname);
                });
                alert.SetNeutralButton("取消", delegate //设置取消按钮和点击事件监听器
                {

                });
                alert.SetCancelable(false);
                UIBuilderShow(this, alert);
                return;
            }
            UIVisibility(firstcheck_layer_main, ViewStates.Visible);
            firstcheck_hint_title.Text = gooname;
            // Fills in the goods' pack size in "0.##" form. The hint submit parses this field with
            // int.TryParse, so only whole numbers are accepted there.
            firstcheck_hint_unitnum.Text = li_specnum.ToString("0.##");
            firstcheck_hint_totalnum.RequestFocus();
            return;
        }

        /// <summary>
        /// Rebuilds a print job from the saved firstcheck row for goocode and opens the range
        /// overlay with 1 to the label count. The label count is num divided by the saved specnum,
        /// rounded up; for example, num 25 and specnum 10 give 2 remainder 5, so 3 labels with the
        /// last one partial. The spec text uses the goods-table pack size passed in. IsSave is
        /// false, so reprinting never inserts a row.
        /// </summary>
        public void RePrint(DataRow row, string goocode, decimal li_specnum, string gooname)
        {
            string goono = row["goo_no"]?.ToString();
            var lsunit = row["goo_unit"]?.ToString();
            var lscontet = row["content"]?.ToString();

            bool printend = false;

            var lsnum = SqliteHelper.ExecuteScalar("select num from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
            var lsspecnum = SqliteHelper.ExecuteScalar("select specnum from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
            var BatchSeq = SqliteHelper.ExecuteScalar("select batchseq from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
            var ValidDate = SqliteHelper.ExecuteScalar("select validdate from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
            var detailid = SqliteHelper.ExecuteScalar("select id from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
            string ls_spec = li_specnum.ToString("0.##") + "/" + lsunit + " " + lscontet;
            DateTime ValidTime = GyConvert.of_ToDatetime(ValidDate);
            // int.Parse requires the saved num and specnum to be whole numbers.
            var num = int.Parse(lsnum);
            var sepcnum = int.Parse(lsspecnum);
            var li_num = num / sepcnum;
            if (num % sepcnum != 0)
            {
                li_num++;
                printend = true;
            }
            var accountdetailid = GyConvert.of_ToInt32(detailid);
            re_printInfo = new PrintInfo()
            {
                BatchSeq = BatchSeq,
                ValidDate = ValidTime,
                printNum = li_num,
                specNum = sepcnum,
                checkNum = num,
                GooName = gooname,
                GooNo = goono,
                GooCode = goocode,
                Spec = ls_spec,
                printEnd = printend,
                IsSave = false,
                detailid = accountdetailid
            };

            // Title shows the total label count; the range defaults to every label.
            firstcheck_print_title.Text = string.Format("请选择重新打印的标贴:(共{0}张)", li_num);
            firstcheck_print_totalnum.Text = "1";
            firstcheck_print_unitnum.Text = li_num.ToString() + "";
            UIVisibility(this.firstcheck_print_main, ViewStates.Visible);

        }


        /// <summary>
        /// 提交确定 显示之前输入的内容
        /// </summary>
        private void Firstcheck_hint_submit_Click(object sender, EventArgs e)
        {
            new Thread(() =>
            {
                try
                {
                    // The overlay is hidden before validation, so an input error closes it and the
                    // values must be entered again through ManualOutOne.
                    UIVisibility(firstcheck_layer_main, ViewStates.Gone);
                    Tools.HideKeyboard(this);
                    var row = adt_main.Rows[ai_position];
                    string gooname = row["goo_name"]?.ToString();
                    string goocode = row["goo_code"]?.ToString();
                    string goono = row["goo_no"]?.ToString();
                    var lsspecnum = row["specnum"]?.ToString();
                    var lsunit = row["goo_unit"]?.ToString();
                    var lscontet = row["content"]?.ToString();

                    decimal.TryParse(lsspecnum, out decimal li_specnum);

                    string ls_spec = li_specnum.ToString("0.##") + "/" + lsunit + " " + lscontet;

                    var cbn_store = sp_store.SelectedItem?.ToString();
                    var sto_code = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + cbn_store);
                    if (string.IsNullOrEmpty(goocode))
                    {
                        MP3Sound(false);
                        BaseActivity.ShowAlter(this, "未取到商品信息,\n请重新选择盘点商品");
                        outone_txt_location.RequestFocus();
                        return;
                    }
                    if (cbn_store == "请选择")
                    {
                        MP3Sound(false);
                        BaseActivity.ShowAlter(this, "请选择盘点仓库");
                        outone_txt_location.RequestFocus();
                        return;
                    }

                    if (IsMustLocation && outone_txt_location.Text == "")
                    {
                        MP3Sound(false);
                        BaseActivity.ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码");
                        outone_txt_location.RequestFocus();
                        return;
                    }
                    if (firstcheck_hint_totalnum.Text == "")
                    {
                        ShowAlter(this, "盘点数量不能为空");
                        return;
                    }
                    if (firstcheck_hint_unitnum.Text == "")
                    {
                        ShowAlter(this, "规格数量不能为空");
                        return;
                    }

                    if (!int.TryParse(firstcheck_hint_totalnum.Text, out int li_num))
                    {
                        ShowAlter(this, "盘点数量不正确");
                        return;
                    }
                    if (!int.TryParse(firstcheck_hint_unitnum.Text, out int li_spec))
                    {
                        ShowAlter(this, "规格数量不正确");
                        return;
                    }

                    // Both values must be whole numbers of at least 1. This also keeps the
                    // divisions below from dividing by zero.
                    if (li_num < 1)
                    {
                        ShowAlter(this, "盘点数量不正确，请输入一个大于0的数");
                        return;
                    }

                    if (li_spec < 1)
                    {
                        ShowAlter(this, "规格数量不正确，请输入一个大于0的数");
                        return;
                    }
                    // Pieces as an exact decimal; for example, 25 counted with pack size 10 gives
                    // 2.5.
                    decimal ldc_piece = (decimal)li_num / (decimal)li_spec;
                    RunOnUiThread(() =>
                    {
                        firstcheck_hint_totalnum.Text = "";
                        firstcheck_hint_unitnum.Text = "";
                    });
                    // Label count rounded up. 25/10 gives 2 remainder 5, so 3 labels with printend
                    // true; 20/10 gives 2 labels and printend false.
                    var li_print = li_num / li_spec;
                    var printend = false;
                    if (li_num % li_spec != 0)
                    {
                        li_print++;
                        printend = true;
                    }

                    // Checked again here because a row for this goods may have been saved since
                    // ManualOutOne checked.
                    var ldthad = SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
                    if (ldthad > 0)
                    {
                        AlertDialog.Builder alert = new AlertDialog.Builder(this);//实例化AlertDialog
                        alert.SetTitle("提示");
                        alert.SetMessage("该品种已经盘点，不能重复盘点。");
                        alert.SetNegativeButton("确定", delegate
                        {

                        });
                        // Reprint from this dialog repeats RePrint's calculation inline, using the
                        // saved num, specnum, batch, validity and id. It fills re_printInfo and
                        // opens the range overlay.
                        alert.SetNeutralButton("重新打印", delegate
                        {
                            var lsnum = SqliteHelper.ExecuteScalar("select num from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
                            var ls_respecnum = SqliteHelper.ExecuteScalar("select specnum from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
                            var reBatchSeq = SqliteHelper.ExecuteScalar("select batchseq from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
                            var reValidDate = SqliteHelper.ExecuteScalar("select validdate from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
                            var reDetailid = SqliteHelper.ExecuteScalar("select id from firstcheck where goo_code=@goo_code", "@goo_code=" + goocode);
                            DateTime ValidTime = GyConvert.of_ToDatetime(reValidDate);
                            li_num = int.Parse(lsnum);
                            li_spec = int.Parse(ls_respecnum);
                            li_print = li_num / li_spec;
                            if (li_num % li_spec != 0)
                            {
                                li_print++;
                                printend = true;
                            }
                            var accountdetailid = GyConvert.of_ToInt32(reDetailid);
                            firstcheck_print_title.Text = string.Format("请选择重新打印的标贴:(共{0}张)", li_print);
                            firstcheck_print_totalnum.Text = "1";
                            firstcheck_print_unitnum.Text = li_print.ToString() + "";
                            UIVisibility(this.firstcheck_print_main, ViewStates.Visible);
                            re_printInfo = new PrintInfo()
                            {
                                BatchSeq = reBatchSeq,
                                ValidDate = ValidTime,
                                printNum = li_print,
                                specNum = li_spec,
                                checkNum = li_num,
                                GooName = gooname,
                                GooNo = goono,
                                GooCode = goocode,
                                Spec = ls_spec,
                                printEnd = printend,
                                IsSave = false,
                                detailid = accountdetailid
                            };
                        });
                        alert.SetCancelable(false);
                        UIBuilderShow(this, alert);
                        return;
                    }

                    // The ERP call needs a login. IsLogin receives the title bar and handles the
                    // not-logged-in case itself.
                    if (!IsLogin(menu))
                    {
                        return;
                    }
                    menu.ShowMessage("正在获取批次信息,请稍后...");
                    // The ERP returns the batch number, validity date and detail id for this
                    // store, goods, quantity and label count. Any result other than "OK" is shown
                    // as the error text.
                    var result = ERPGet.GetFirstCheck(sto_code, goocode, li_num, li_print, out string BatchSeq, out DateTime ValidDate, out int detailid);
                    menu.HideMessage();
                    if (result != "OK")
                    {
                        ShowAlter(this, result);
                        return;
                    }
                    // IsSave is true, so this count is written to firstcheck after printing, or
                    // directly by the "save only" button.
                    PrintInfo info = new PrintInfo()
                    {
                        BatchSeq = BatchSeq,
                        ValidDate = ValidDate,
                        printNum = li_print,
                        specNum = li_spec,
                        checkNum = li_num,
                        GooName = gooname,
                        GooNo = goono,
                        GooCode = goocode,
                        Spec = ls_spec,
                        printEnd = printend,
                        IsSave = true,

                        piece = ldc_piece,
                        store = sto_code,
                        location = outone_txt_location.Text,
                        detailid=detailid
                    };
                    AlertDialog.Builder alert1 = new AlertDialog.Builder(this);//实例化AlertDialog
                    alert1.SetTitle("提示");
                    alert1.SetMessage("本次是否打印？");
                    // Saves without printing; labels can be printed later through the duplicate
                    // dialog's reprint.
                    alert1.SetNegativeButton("稍后重新打印", delegate
                    {
                        if (SaveToSqlite(info))
                        {
                            ShowAlter(this, "保存成功");
                        }
                    });
                    alert1.SetNeutralButton("现在打印", delegate
                    {
                        // PrintQrcode does its work on its own thread, so this refresh may run
                        // before the row is saved. SaveToSqlite refreshes the totals again once it
                        // saves.
                        PrintQrcode(info);
                        RunOnUiThread(() =>
                        {
                            ShowNum();
                        });
                    });
                    alert1.SetCancelable(false);
                    UIBuilderShow(this, alert1);
                }
                catch (Exception ex)
                {
                    // Any exception in the flow is shown with its stack trace.
                    BaseActivity.ShowAlter(this, "出现错误:" + ex.Message + ex.StackTrace);
                }
            }).Start();

        }

        /// <summary>
        /// 重新打印确认
        /// </summary>
        private void Firstcheck_print_submit_Click(object sender, EventArgs e)
        {
            if (firstcheck_print_totalnum.Text.Trim() == "")
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "开始序号不能为空");
                firstcheck_print_totalnum.RequestFocus();
                return;
            }
            if (firstcheck_print_unitnum.Text.Trim() == "")
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "结束序号不能为空");
                firstcheck_print_unitnum.RequestFocus();
                return;
            }
            if (!int.TryParse(firstcheck_print_totalnum.Text.Trim(), out int li_begin))
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "开始序号不正确");
                firstcheck_print_totalnum.RequestFocus();
                return;
            }
            if (!int.TryParse(firstcheck_print_unitnum.Text.Trim(), out int li_end))
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "结束序号不正确");
                firstcheck_print_unitnum.RequestFocus();
                return;
            }
            if (li_begin <= 0)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "开始序号请从1开始");
                firstcheck_print_totalnum.RequestFocus();
                return;
            }
            if (li_begin > re_printInfo.printNum)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "开始序号不能大于总打印张数");
                firstcheck_print_totalnum.RequestFocus();
                return;
            }
            if (li_end > re_printInfo.printNum)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "结束序号不能大于总打印张数");
                firstcheck_print_unitnum.RequestFocus();
                return;
            }
            if (li_begin > li_end)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "开始序号不能大于结束序号");
                firstcheck_print_unitnum.RequestFocus();
                return;
            }
            // Kept in fields because PrintQrcode's loop and ERPGet.SendSharePint read the range
            // from here, not from parameters.
            re_begin = li_begin;
            re_end = li_end;
            RunOnUiThread(() =>
            {
                firstcheck_print_totalnum.Text = "";
                firstcheck_print_unitnum.Text = "";
            });
            // The shared-printer route sends re_printInfo with the range to PrintToERP instead of
            // printing over Bluetooth.
            if (sharePrint)
            {
                this.UIVisibility(firstcheck_print_main, ViewStates.Gone);
                PrintToERP(re_printInfo);
                return;
            }

            new Thread(() =>
            {
                try
                {
                    this.UIVisibility(firstcheck_print_main, ViewStates.Gone);

                    PrintQrcode(re_printInfo, true);
                }
                catch (Exception ex)
                {
                    BaseActivity.ShowAlter(this, "出现错误:" + ex.Message + ex.StackTrace);
                }
            }).Start();
        }


        /// <summary>
        /// 打印
        /// </summary>
        private void PrintQrcode(PrintInfo info, bool lb_reprint = false)
        {
            var address = ErpPrint.DefaulBluetoothAddress;
            string lastName = ErpPrint.DefaultBluetoothName;

            if (string.IsNullOrEmpty(address))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);//实例化AlertDialog
                alert.SetTitle("提示");
                alert.SetMessage("未配置蓝牙打印机，无法进行初期盘点。\n点击确定返回主页");
                alert.SetNegativeButton("确定", delegate
                {
                    StartActivity(new Intent(this, typeof(MainActivity)));
                    this.Finish();
                });
                alert.SetCancelable(false);
                UIBuilderShow(this, alert);
                return;
            }

            //蓝牙连接小票打印机
            ErpPrint.localAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
            if (ErpPrint.localAdapter == null)
            {
                menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }

            new Thread(() =>
            {
                menu.ShowMessage($"正在连接打印机{lastName},请稍后...");


                // Turns Bluetooth on if needed and polls up to 50 times at 100 ms, about five
                // seconds, for it to become enabled.
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    ErpPrint.localAdapter.Enable();
                    for (int i = 0; i < 50 && !ErpPrint.localAdapter.IsEnabled; i++)
                    {
                        Thread.Sleep(100);
                    }
                }

                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    menu.HideMessage();
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);//实例化AlertDialog
                    alert.SetTitle("提示");
                    alert.SetMessage($"无法打开蓝牙,打印机:{lastName}\r\n点击确定返回主页");
                    alert.SetNegativeButton("确定", delegate
                    {
                        StartActivity(new Intent(this, typeof(MainActivity)));
                        this.Finish();
                    });
                    alert.SetCancelable(false);
                    UIBuilderShow(this, alert);
                    return;
                }

                var detailid= info.detailid;
                menu.ShowMessage($"正在连接打印机{ErpPrint.DefaultBluetoothName}...");
                // A new MergePrint is created per job and disconnected at the end; PrientQrCode
                // uses this.print for every label.
                this.print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);

                // If the printer cannot be reached, a new count is still saved. The duplicate
                // check then finds it, and it can be reprinted from ManualOutOne.
                if (!this.print.Connect())
                {
                    if (info.IsSave)
                    {
                        SaveToSqlite(info);
                    }
                    BaseActivity.ShowAlter(this, this.print.ErrMsg);
                    return;
                }
                // printnum is 0-based and the label number is printnum + 1. In a reprint, labels
                // outside the chosen range are skipped, but the loop still runs through them.
                for (int printnum = 0; printnum < info.printNum; printnum++)
                {
                    if (!lb_reprint || ((re_begin <= printnum + 1) && (re_end >= printnum + 1)))
                    {
                        menu.ShowMessage($"正在打印第{printnum + 1}张...");
                        // Every label except the last carries specNum units, or checkNum when the
                        // whole count is smaller than one pack. Its QR seq is the label number.
                        if (printnum < info.printNum - 1)
                        {
                            int ll_num = info.specNum;
                            if (info.checkNum < info.specNum)
                            {
                                ll_num = info.checkNum;
                            }
                            var qrcode = $"id={detailid};code={info.GooCode};num={ll_num};seq={printnum + 1};s={info.specNum};b={info.BatchSeq};v={info.ValidDate.ToString("yyyyMMdd")};";
                            PrientQrCode(info.Spec, info.GooName, info.GooNo, qrcode, info, printnum + 1, ll_num, false);

                        }
                        else
                        {
                            // The last label carries the remainder, or a full pack when the count
                            // divides evenly. Its QR seq is 0. With checkNum 25 and specNum 10,
                            // labels 1 and 2 carry 10 each and label 3 carries 5 with printEnd
                            // true; with checkNum 20, label 2 carries 10 with printEnd false.
                            int ll_num = info.specNum;
                            if (info.checkNum % info.specNum != 0)
                            {
                                ll_num = info.checkNum % info.specNum;
                            }
                            if (ll_num != info.specNum)
                            {
                                info.printEnd = true;
                            }
                            else
                            {
                                info.printEnd = false;
                            }
                            var qrcode = $"id={detailid};code={info.GooCode};num={ll_num};seq={0};s={info.specNum};b={info.BatchSeq};v={info.ValidDate.ToString("yyyyMMdd")};";
                            PrientQrCode(info.Spec, info.GooName, info.GooNo, qrcode, info, printnum + 1, ll_num, info.printEnd);
                        }
                    }
                    // The id is decremented for every label, printed or skipped, so label k always
                    // carries detailid - (k - 1). A partial reprint therefore reproduces the same
                    // ids as the full print.
                    detailid--;
                }
                this.print.Disconnect();
                menu.HideMessage();
                // Saved only after the loop, so a new count is recorded once, after all its labels
                // are sent.
                if (info.IsSave)
                {
                    SaveToSqlite(info);
                }
                menu.HideMessage();
            }).Start();

        }

        /// <summary>
        /// 保存数据
        /// </summary>
        private bool SaveToSqlite(PrintInfo info)
        {
            Sqlite_create_sql of_sql = new Sqlite_create_sql("firstcheck");
            of_sql.of_AddCol("goo_code", info.GooCode);
            of_sql.of_AddCol("num", info.checkNum);
            of_sql.of_AddCol("specnum", info.specNum);
            of_sql.of_AddCol("piece", info.piece.ToString("0.####"));
            of_sql.of_AddCol("store", info.store);
            of_sql.of_AddCol("location", info.location);
            of_sql.of_AddCol("batchseq", info.BatchSeq);
            of_sql.of_AddCol("validdate", info.ValidDate.ToString("yyyy-MM-dd 00:00:00"));
            of_sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            of_sql.of_AddCol("isup", "N");
            // The ERP detail id is stored with the row, so RePrint can later rebuild the same
            // label ids.
            of_sql.of_AddCol("id", info.detailid);

            var result = of_sql.of_execute();
            if (result <= 0)
            {
                BaseActivity.ShowAlter(this, "保存失败");
                return false;
            }
            
            // Refreshes totals so the new row's quantity and pieces appear at once.
            ShowNum();
            return true;
        }

        /// <summary>
        /// 交给共享打印机打印
        /// </summary>
        private void PrintToERP(PrintInfo info, string printName = "")
        {
            new Thread(() =>
            {
                if (printName == "")
                {
                    menu.ShowMessage("正在获取共享打印机信息...");
                    var result = ERPGet.GetSharePint(out Dictionary<string, string> as_print);
                    if (result != "OK")
                    {
                        menu.HideMessage();
                        ShowAlter(this, "获取共享打印机信息失败:" + result);
                        return;
                    }
                    // "OK" with a null dictionary is treated as no shared printer being available.
                    if (as_print == null)
                    {
                        menu.HideMessage();
                        ShowAlter(this, "获取共享打印机信息失败:未找到共享打印机");
                        return;
                    }
                    this.RunOnUiThread(() =>
                    {
                        AlertDialog alertDialog = null;
                        AlertDialog.Builder builder = null;
                        alertDialog = null;
                        builder = new AlertDialog.Builder(this);
                        List<string> prnlist = new List<string>();
                        foreach (var ls_key in as_print.Keys)
                        {
                            prnlist.Add(ls_key);
                        }
                        string[] players = prnlist.ToArray();
                        alertDialog = builder.SetIcon(Resource.Drawable.ic_launcher).
                            SetTitle("选择打印机:").SetItems(players, delegate (object _o, DialogClickEventArgs _e)
                            {
                                this.PrintToERP(info, players[_e.Which]);
                            }).Create();
                        alertDialog.Show();
                    });
                    // The chooser's callback starts the second pass, so this pass ends here.
                    return;
                }
                else
                {
                    menu.ShowMessage("正在将打印任务交给共享打印机...");
                    var result = ERPGet.SendSharePint(info, printName,re_begin,re_end);
                    if (result != "OK")
                    {
                        menu.HideMessage();
                        ShowAlter(this, "共享打印失败:" + result);
                        return;
                    }
                    else
                    {
                        menu.HideMessage();
                        ShowAlter(this, "已将打印任务提交给:" + printName);
                    }
                }

            }).Start();
        }


        /// <summary>
        /// 提交到erp
        /// </summary>
        private void Btn_submit_Click(object sender, EventArgs e)
        {
            int ldc_piece = Convert.ToInt32(SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck where isup='N'"));
            if (ldc_piece <= 0)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "没有需要上传的数据");
                Tools.HideKeyboard(this);
                return;
            }
            new Thread(SubmitDataThread).Start();
        }

        /// <summary>
        /// 线程处理
        /// </summary>
        private void SubmitDataThread()
        {
            if (!IsLogin(menu))
            {
                return;
            }

            menu.ShowMessage("正在上传,请稍后...");
            //上传erp
            if (ErpSend.SendFirstCheck())
            {
                RunOnUiThread(() =>
                {
                    ShowNum();
                });
            }
            BaseActivity.ShowAlter(this, ErpSend.Msg, "上传结果:");
            menu.HideMessage();
        }

        /// <summary>
        /// Writes the fixed marker "outone" under the key "name" into the saved state before the
        /// base class saves its own.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }


        /// <summary>
        /// 返回键
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.Back:

                    StartActivity(new Intent(this, typeof(MainActivity)));
                    this.Finish();
                    return true;
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Catches Back on key-down at dispatch level, before focused views such as the edit boxes
        /// see it, and sends the user to MainActivity. Other keys take the normal dispatch path.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
