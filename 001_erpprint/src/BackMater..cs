/*
 * Records material returns from a workshop to a store, uploads each entry to the ERP server and
 * can print Bluetooth QR labels for it. The user picks a store, a workshop and a return cause,
 * then searches goods or scans a box label. A scanned label goes straight to ManualOutOne, which
 * checks the choices and opens a quantity overlay. The submit handler checks the input on a worker
 * thread and works out the label count. If the label gave no batch data, it fetches batch,
 * validity and detail id from ERP, then hands a PrintInfo to SaveToSqlite, which uploads it and
 * offers PrintQrcode. The batch fields, ai_position and the goods table are shared state that
 * Search resets and later steps read.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Bluetooth;
using Android.Views.InputMethods;

using baseclass;
using System.Collections;
using System.Data;
using System.IO;
using Android.Graphics;

namespace erp.print
{
    /// <summary>
    /// Screen label shown by Android for this activity.
    /// </summary>
    [Activity(Label = "退料录入")]
    public class BackMaterActivity : BaseActivity
    {
        /// <summary>
        /// Title bar with two menu items and a back action; worker threads also use it to show and
        /// hide progress messages.
        /// </summary>
        private TitleBar menu;
        private EditText txt_sarch;
        private Button btn_clear;
        private Spinner sp_store;
        private Spinner sp_shop;
        private Spinner sp_backtype;
        private ListView list_main;
        //出库库位
        private LinearLayout outone_lay_location;
        /// <summary>
        /// Holds the last accepted location code; empty text means no location, which ManualOutOne
        /// and the submit handler reject when IsMustLocation is set.
        /// </summary>
        private TextView outone_txt_location;
        /// <summary>
        /// Raw location input; ScanLocation clears it after every attempt.
        /// </summary>
        private EditText outone_edit_location;
        private ImageView outone_btn_scan_location;

        /// <summary>
        /// Set by Sp_store_ItemSelected when the chosen store's needlocation column is "Y", and
        /// reset to false on every store selection.
        /// </summary>
        bool IsMustLocation;
        /// <summary>
        /// Return-cause rows (getmatercause, cause, getmatertype); the spinner shows the cause
        /// text, and ManualOutOne maps the chosen text back to getmatercause through this table.
        /// </summary>
        private DataTable adt_back;
        /// <summary>
        /// Current goods result keyed on goo_code; ManualOutOne and the submit handler read the row
        /// at ai_position.
        /// </summary>
        private DataTable adt_main;
        /// <summary>
        /// sho_code of the selected workshop, set in ManualOutOne and sent with the upload.
        /// </summary>
        private string as_shoptype;
        /// <summary>
        /// getmatercause code of the selected return cause, set in ManualOutOne and sent with the
        /// upload.
        /// </summary>
        private string as_backtype;
        /// <summary>
        /// Batch number from a scanned label or from ERPGet.GetBackCheck; Search clears it, and an
        /// empty value makes the submit handler ask the server.
        /// </summary>
        private string as_batchseq;
        /// <summary>
        /// Validity date text, filled and cleared together with as_batchseq and parsed by
        /// GyConvert.of_ToDatetime when the PrintInfo is built.
        /// </summary>
        private string as_validdate;
        /// <summary>
        /// Detail id carried into the PrintInfo and the QR payload; Search sets it to -1, a scanned
        /// label sets it from its "id" entry (0 when missing), and the server lookup overwrites it.
        /// </summary>
        private int ai_detailid;
        /// <summary>
        /// Full-screen overlay holding the quantity dialog; ManualOutOne shows it and cancel or
        /// submit hides it.
        /// </summary>
        private RelativeLayout firstcheck_layer_main;
        private LinearLayout firstcheck_hint_layer;
        private EditText firstcheck_hint_totalnum;
        private EditText firstcheck_hint_unitnum;
        private TextView firstcheck_hint_title;
        private Button firstcheck_hint_cancel;
        private Button firstcheck_hint_submit;
        /// <summary>
        /// Set only after a successful upload; ManualOutOne refuses the same goods code when it
        /// comes again right after.
        /// </summary>
        private string as_GooCode = "";//当次录入的商品编码
        /// <summary>
        /// Every uploaded goods code with its PrintInfo; entries are only added, so each goods code
        /// can be submitted once while this activity lives.
        /// </summary>
        private Dictionary<string, FirstcheckActivity.PrintInfo> ady_main = new Dictionary<string, FirstcheckActivity.PrintInfo>();
        /// <summary>
        /// Row index into adt_main for the goods being entered; the label path of Search sets it to
        /// 0.
        /// </summary>
        public int ai_position;
        /// <summary>
        /// Printer session created per print job in PrintQrcode; PrientQrCode draws on it, so it
        /// must be connected first.
        /// </summary>
        MergePrint print;
        /// <summary>
        /// Registers the scanner broadcast receiver, builds the title bar, fills the three spinners
        /// from local SQLite, and wires the location input and the quantity overlay.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.backmater);
            // Hardware scan broadcasts for these actions reach DeCodeReceiver, whose result is
            // passed to ScanLocation, so a scan received here lands in the location field.
            IntentFilter iFilter = new IntentFilter();
            iFilter.AddAction("android.intent.ACTION_DECODE_DATA");
            iFilter.AddAction("com.android.decodewedge.decode_action");
            iFilter.AddCategory("com.android.decodewedge.decode_category");
            dereceiver = new DeCodeReceiver();
            RegisterReceiver(dereceiver, iFilter);
            dereceiver.QrCodeResult = new DeCodeReceiver.QrCodeDelegate(ScanLocation);

            menu = new TitleBar(this, "退料录入", new string[] { "返回首页", "刷新产品信息" });
            menu.Menu1_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            // Starts the goods sync, shows a message for a fixed two seconds on a worker thread,
            // then clears and focuses the search box.
            menu.Menu2_Click += delegate
            {
                BillUpdate.SyncGoodsNo(1000);
                new Thread(new ThreadStart(() =>
                {
                    menu.ShowMessage("正在刷新,请稍后...");
                    Thread.Sleep(2000);
                    menu.HideMessage();
                    // View changes are posted to the UI thread because this code runs on the
                    // worker thread.
                    RunOnUiThread(() =>
                    {
                        txt_sarch.Text = "";
                        txt_sarch.RequestFocus();
                    });
                    BaseActivity.ShowAlter(this, "已刷新产品信息", "提示：");
                })).Start();
            };
            menu.Back_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            txt_sarch = FindViewById<EditText>(Resource.Id.ck_edit_search);
            btn_clear = FindViewById<Button>(Resource.Id.ck_btn_clear);
            sp_store = FindViewById<Spinner>(Resource.Id.backmater_spinner_store);
            sp_shop = FindViewById<Spinner>(Resource.Id.backmater_spinner_shop);
            sp_backtype = FindViewById<Spinner>(Resource.Id.backmater_spinner_backtype);
            list_main = FindViewById<ListView>(Resource.Id.ck_listview);
            list_main.ItemLongClick += new EventHandler<AdapterView.ItemLongClickEventArgs>(List_main_ItemLongClick);
            sp_store.KeyPress += delegate (object o, View.KeyEventArgs e) { };
            sp_shop.KeyPress += delegate (object o, View.KeyEventArgs e) { };

            //填充仓库
            string ls_defaultstor = MysysSet.of_GetMySysSet("BackMater", "defaultstor");
            // Stays -1 when no store matches; a match adds 1 for the "请选择" placeholder, e.g. a
            // default store at row index 2 of store_dt becomes spinner position 3.
            int li_position = -1;
            // Stores whose name contains 待检 are not offered.
            DataTable store_dt = SqliteHelper.ExecuteDataTable("select sto_name from store where sto_name not like '%待检%'");
            var store_list = new List<string>();
            store_list.Add("请选择");
            foreach (DataRow item in store_dt.Rows)
            {
                store_list.Add(item["sto_name"].ToString().Trim());
                if (item["sto_name"].ToString().Trim() == ls_defaultstor)
                {
                    li_position = store_dt.Rows.IndexOf(item) + 1;
                }
            }
            // The handler is attached before SetSelection, so applying the default store also runs
            // the location rules for it.
            sp_store.Adapter = new SpinnerAdapter(this, store_list.ToArray());
            sp_store.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(Sp_store_ItemSelected);
            if (li_position != -1)
            {
                sp_store.SetSelection(li_position);
            }
            //填充车间
            DataTable shop_dt = SqliteHelper.ExecuteDataTable("select sho_code,sho_name from shop");
            var shop_list = new List<string>();
            shop_list.Add("请选择车间");
            foreach (DataRow item in shop_dt.Rows)
            {
                shop_list.Add(item["sho_name"].ToString().Trim());
            }
            sp_shop.Adapter = new SpinnerAdapter(this, shop_list.ToArray());

            //填充退料类型
            adt_back = new DataTable();
            // The table must exist before the local query below can run.
            Create_getmater_cause();
            string sql = "SELECT getmatercause,cause,getmatertype FROM getmater_cause";
            adt_back = SqliteHelper.ExecuteDataTable(sql);
            // An empty local cache is filled once from the ERP server and written row by row, so
            // later openings read only the local copy.
            if (adt_back == null || adt_back.Rows.Count == 0)
            {
                adt_back = ERPcommClient.ExecuteDataTable(sql, "select", "", "领料类型", 0);
                SqliteDbca dbca = new SqliteDbca();
                foreach (DataRow item in adt_back.Rows)
                {
                    // Each row is inserted through the shared dbca, and the whole batch is
                    // committed once after the loop.
                    Sqlite_create_sql dw = new Sqlite_create_sql(dbca, "getmater_cause");
                    dw.of_AddCol("getmatercause", item["getmatercause"]);
                    dw.of_AddCol("cause", item["cause"]);
                    dw.of_AddCol("getmatertype", item["getmatertype"]);
                    dw.of_execute();
                }
                dbca.CommitAndClose();
            }
            //填充退料类型
            if (adt_back != null && adt_back.Rows.Count > 0)
            {
                var cause_list = new List<string>();
                cause_list.Add("请选择退料类型");
                foreach (DataRow item in adt_back.Rows)
                {
                    cause_list.Add(item["cause"].ToString().Trim());
                }
                sp_backtype.Adapter = new SpinnerAdapter(this, cause_list.ToArray());
            }

            //条码扫描
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
            //出库库位
            outone_lay_location = FindViewById<LinearLayout>(Resource.Id.ck_lay_location);
            outone_txt_location = FindViewById<TextView>(Resource.Id.ck_txt_location);
            outone_edit_location = FindViewById<EditText>(Resource.Id.ck_edit_location);
            outone_btn_scan_location = FindViewById<ImageView>(Resource.Id.ck_btn_scan_location);
            // An insertion of more than one character, as from a paste or a keyboard-wedge
            // scanner, is treated as a finished scan; single typed characters wait for Enter.
            outone_edit_location.TextChanged += delegate (object o, Android.Text.TextChangedEventArgs e)
            {
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation();
                }
            };
            // Enter is consumed and submits the location; other keys pass through.
            outone_edit_location.KeyPress += delegate(object sender,View.KeyEventArgs e)
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if(e.KeyCode == Keycode.Enter)
                {
                    ScanLocation();
                }
            };
            // Camera scan; a null result means the user cancelled.
            outone_btn_scan_location.Click += async delegate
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

            // Every edit reruns Search, including the clearing of the box that Search itself does
            // for a scanned label.
            txt_sarch.TextChanged += delegate { Search(); };
            btn_clear.Click += delegate { txt_sarch.Text = ""; Tools.HideKeyboard(this); };

            firstcheck_layer_main = FindViewById<RelativeLayout>(Resource.Id.firstcheck_layer_main);
            firstcheck_hint_layer = FindViewById<LinearLayout>(Resource.Id.firstcheck_hint_layer);
            firstcheck_hint_title = FindViewById<TextView>(Resource.Id.firstcheck_hint_title);
            firstcheck_hint_totalnum = FindViewById<EditText>(Resource.Id.firstcheck_hint_totalnum);
            firstcheck_hint_unitnum = FindViewById<EditText>(Resource.Id.firstcheck_hint_unitnum);
            firstcheck_hint_cancel = FindViewById<Button>(Resource.Id.firstcheck_hint_btn_cancel);
            firstcheck_hint_submit = FindViewById<Button>(Resource.Id.firstcheck_hint_btn_submit);
            // The empty handler makes the overlay clickable, so taps on it do not reach the views
            // underneath.
            firstcheck_layer_main.Click += delegate { };
            // Cancel only hides the overlay; the entered numbers stay in the fields.
            firstcheck_hint_cancel.Click += delegate
            {
                Tools.HideKeyboard(this);
                this.UIVisibility(firstcheck_layer_main, Android.Views.ViewStates.Gone);
            };
            firstcheck_hint_submit.Click += Firstcheck_hint_submit_Click;
        }
        /// <summary>
        /// 退料类型
        /// </summary>
        /// <returns></returns>
        public static int Create_getmater_cause()
        {
            // Creates the local cause table only when missing, with getmatercause as primary key;
            // both paths return 0.
            if (!SqliteHelper.of_ExistTable("getmater_cause"))
            {
                string ai_sql = @"CREATE TABLE getmater_cause ( 
                                    getmatercause VARCHAR(100) NOT NULL,
                                    cause VARCHAR(100) NULL,
                                    getmatertype VARCHAR(100) NULL,
                                    primary key (getmatercause) 
                                    );  ";
                SqliteHelper.ExecuteNonQuery(ai_sql);
                Thread.Sleep(200);
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Long press offers a one-item menu that opens GoodsPhotoActivity with the row's goods
        /// code and name.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            DataRow dr = adt_main.Rows[e.Position];
            string ls_goocode = dr["goo_code"]?.ToString();
            string ls_gooname = dr["goo_name"]?.ToString();
            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new AlertDialog.Builder(this);
            string[] players = new string[] { "查看图片" };
            alertDialog = builder
                .SetIcon(Resource.Mipmap.ic_launcher_round)
                .SetTitle("")
                .SetItems(players, new EventHandler<DialogClickEventArgs>(
                    delegate (object _o, DialogClickEventArgs _e)
                    {
                        // Whichever item is picked, the same photo screen is opened.
                        string name = players[_e.Which];
                        Intent intent01 = new Intent();
                        Bundle bundle = new Bundle();
                        bundle.PutString("goocode", ls_goocode.Trim());
                        bundle.PutString("gooname", ls_gooname.Trim());
                        intent01.PutExtras(bundle);
                        intent01.SetClass(this, typeof(GoodsPhotoActivity));
                        StartActivity(intent01);
                    })).Create();
            alertDialog.Show();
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
        /// Draws one label and prints it: batch and validity before the content line, goods number
        /// and name over up to two lines, the quantity, an optional tail mark, the sequence number
        /// and the same QR code twice.
        /// </summary>
        private void PrientQrCode(string content,string gooname,string goono, string qrcode, FirstcheckActivity.PrintInfo info,int print_num,int num,bool printend)
        {
            // Validity is printed as yyyyMMdd, e.g. "批次:B01 有效期:20240131".
            string batchseq = string.Format("批次:{0} 有效期:{1}",info.BatchSeq,info.ValidDate.ToString("yyyyMMdd"));
            content = batchseq + " " + content;

            print.drawInit(75, 50);
            // Double spaces and full-width parentheses are changed to single spaces and ASCII
            // before the length is measured.
            gooname = gooname.Trim();
            gooname = gooname.Replace("  ", " ");
            gooname = gooname.Replace("（","(");
            gooname = gooname.Replace("）", ")");
            string gooname_other = "";
            gooname = goono + " " + gooname;
            // Under 24 units the whole "number name" text fits on line one and line two repeats
            // the goods number; otherwise line one gets the first 24 units from Tools.StrLengthGB
            // and line two gets the remainder.
            int gooname_length = Tools.StrLength(gooname);
            if (gooname_length < 24)
            {
                print.drawText(gooname, 15, 15, 2);
            }
            else
            {
                string gooname_current = Tools.StrLengthGB(gooname, 24);
                // The remainder is what is left after the line-one text is removed.
                gooname_other = gooname.Replace(gooname_current, "");
                print.drawText(gooname_current, 15, 15, 2);
                goono = gooname_other;
            }
            
            print.drawText(goono, 15, 70, 2);
            print.drawText(content, 15, 130, 1);
            // Quantity on this label; the tail mark is added only when printend is true.
            print.drawText("数量:" + num.ToString(), 228, 200, 1);
            if (printend)
            {
                print.drawText("【尾数】", 218, 230, 1);
            }
            // print_num is the label's 1-based position in the job, passed by PrintQrcode.
            print.drawText(print_num.ToString(), 265, 300, 1);
            print.drawQRcode(qrcode, 15, 170, 5);
            print.drawQRcode(qrcode, 350, 170, 5);
            print.drawPrint();
            // Pause of one second after each label before the caller draws the next one.
            Thread.Sleep(1000);
        }
        /// <summary>
        /// 搜索条码
        /// </summary>
        public void Search()
        {
            // Batch data from any earlier scan is dropped on every search, so only a label read in
            // this call can carry batch data forward.
            as_batchseq = "";
            as_validdate = "";
            ai_detailid = -1;
            adt_main = new DataTable();
            string keyword = txt_sarch.Text.Trim();
            //安全校验
            keyword = keyword.Replace("'", "");
            string sql = "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno ";
            sql += " where 1=1 ";
            if (!string.IsNullOrEmpty(keyword))
            {
                Hashtable htb_json;
                //判断是否为箱标
                if (ReadQRCode.ReadGoods(keyword, out htb_json))
                {
                    // Clearing the box re-enters Search with empty text; the label fields are
                    // assigned after that inner call, so its reset does not wipe them.
                    txt_sarch.Text = "";
                    ai_detailid = GyConvert.of_ToInt32(htb_json["id"]?.ToString(), 0);
                    string goo_code = htb_json["code"]?.ToString();
                    string pack_num = htb_json["num"]?.ToString();
                    string pack_seq = htb_json["seq"]?.ToString();
                    string specnum = htb_json["specnum"]?.ToString();
                    as_batchseq = htb_json["batchseq"]?.ToString();
                    as_validdate = htb_json["validdate"]?.ToString();
                    string sql_goods = "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno where goo_code=@goo_code";
                    // Parameters are passed as "@name=value" strings.
                    adt_main = SqliteHelper.ExecuteDataTable(sql_goods, new string[] { "@goo_code=" + goo_code });
                    adt_main.PrimaryKey = new DataColumn[] { adt_main.Columns["goo_code"] };
                    // The list is emptied and ai_position is set to 0, so ManualOutOne works on
                    // the single row just loaded.
                    list_main.Adapter = new BackMaterAdapter(this, new DataTable());
                    Tools.HideKeyboard(this);
                    ai_position = 0;
                    ManualOutOne();
                    return;
                }
                List<string> arr_col = new List<string>();
                arr_col.Add("goo_name");
                arr_col.Add("goo_no");
                //筛选词名称转换
                string ls_orcond = "";//相互匹配
                string ls_andcond = "";//匹配
                // GetFilter returns two condition strings over goo_name and goo_no; the first
                // query uses the one returned as ls_orcond and the second the one returned as
                // ls_andcond.
                gydatatable.GetFilter(arr_col, keyword, out ls_andcond, out ls_orcond);

                string sql_and;
                string sql_or;
                sql_and = sql + " and " + ls_orcond + " limit 30 ";
                sql_or = sql + " and " + ls_andcond + " limit 30 ";
                DataTable adt_and = new DataTable();
                DataTable adt_or = new DataTable();

                // The first query runs alone; no rows means the second query's result is used, 1
                // to 19 rows means the second query's rows are appended, and 20 or more are kept
                // as they are.
                adt_and = SqliteHelper.ExecuteDataTable(sql_and);
                if (adt_and != null)
                {
                    if (adt_and.Rows.Count == 0)
                    {
                        adt_and = SqliteHelper.ExecuteDataTable(sql_or);
                    }
                    else if (adt_and.Rows.Count < 20)
                    {
                        adt_or = SqliteHelper.ExecuteDataTable(sql_or);
                        if (adt_or != null)
                        {
                            // Rows already present by goo_code are skipped, e.g. 5 first-query
                            // rows plus 12 second-query rows with 5 shared give 12 rows.
                            foreach (DataRow orRrow in adt_or.Rows)
                            {
                                if (adt_and.Select("goo_code='" + orRrow["goo_code"]?.ToString() + "'").Length == 0)
                                {
                                    DataRow dr = adt_and.NewRow();
                                    dr["goo_code"] = orRrow["goo_code"];
                                    dr["goo_no"] = orRrow["goo_no"];
                                    dr["goo_name"] = orRrow["goo_name"];
                                    dr["goo_unit"] = orRrow["goo_unit"];
                                    dr["specnum"] = orRrow["specnum"];
                                    dr["content"] = orRrow["content"];
                                    adt_and.Rows.Add(dr);
                                }
                            }
                        }
                    }
                }
                // A null here, from a failed query, reaches the error alert below.
                adt_main = adt_and;
            }
            else
            {
                // With an empty keyword the list shows the first 10 goods.
                sql = sql + " limit 10 ";
                adt_main = SqliteHelper.ExecuteDataTable(sql);
            }

            // A null table means the query failed; the alert shows SqliteHelper.SqlErr and the SQL
            // text.
            if (adt_main == null)
            {
                ShowAlter(this, "查询出错:" + SqliteHelper.SqlErr + sql, "提示：");
                return;
            }
            try
            {
                 // Setting the key fails when goo_code values repeat, and that case is reported
                 // without showing the list.
                 adt_main.PrimaryKey = new DataColumn[] { adt_main.Columns["goo_code"] };
            }
            catch
            {
                ShowAlter(this, "设置主键出错:" + SqliteHelper.SqlErr + sql, "提示：");
                return;
            }
            list_main.Adapter = new BackMaterAdapter(this, adt_main);
        }

        /// <summary>
        /// Entry point for scanner broadcasts, Enter, multi-character input and the camera; the
        /// location is accepted only if ReadQRCode.ReadLocation passes it.
        /// </summary>
        private void ScanLocation(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                // Setting the text fires TextChanged, which for more than one character runs
                // ScanLocation again with no argument; that inner call processes and clears the
                // box, so this outer call then finds it empty and returns.
                outone_edit_location.Text = scantext;
            }
            if (outone_edit_location.Text.Trim() == "")
            {
                return;
            }
            string info = outone_edit_location.Text.Trim();
            // Both the input and the previous location are cleared before the check, so a rejected
            // code leaves no location set.
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";
            Tools.HideKeyboard(this);
            //判断是否为有效库位码
            if (!ReadQRCode.ReadLocation(info))
            {
                MP3Sound(false);
                ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                return;
            }
            MP3Sound(true);
            outone_txt_location.Text = info;
            // Focus returns to the search box after 200 ms so the next scan goes to goods.
            txt_sarch.PostDelayed(() => { txt_sarch.RequestFocus(); }, 200);
        }

        /// <summary>
        /// Shows or hides the location row for the chosen store and saves that store as the default
        /// for the next visit.
        /// </summary>
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            IsMustLocation = false;
            //判断仓库是否需要管理库位
            string storename = sp_store.SelectedItem?.ToString();
            // The placeholder hides the location row, leaves IsMustLocation false and saves no
            // default.
            if(storename == "请选择")
            {
                this.UIVisibility(outone_lay_location, Android.Views.ViewStates.Gone);
                return;
            }    
            // Two lookups: store name to sto_code, then sto_code to its needlocation flag.
            string storecode = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name",new string[] { "@name=" + storename });
            string ls_needlocation = SqliteHelper.ExecuteScalar("select needlocation from store where sto_code=@code",new string[] { "@code=" + storecode });
            if (!string.IsNullOrEmpty(ls_needlocation))
            {
                // The flag is trimmed and upper-cased, so "y" also counts as "Y".
                ls_needlocation = ls_needlocation.Trim().ToUpper();
            }
            if (ls_needlocation == "Y")
            {
                IsMustLocation = true;
                outone_edit_location.PostDelayed(() => { outone_edit_location.RequestFocus(); }, 200);
                this.UIVisibility(outone_lay_location, Android.Views.ViewStates.Visible);
            }
            else
            {
                this.UIVisibility(outone_lay_location, Android.Views.ViewStates.Gone);
            }
            // A location from the previous store is dropped on every store change.
            outone_txt_location.Text = "";
            MysysSet.of_SetMySysSet("BackMater","defaultstor",storename,"");
        }
        /// <summary>
        /// Reruns the goods search when raised.
        /// </summary>
        private void Sp_storetype_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            Search();
        }
        /// <summary>
        /// Checks store, location, workshop, return cause and the selected goods, sets as_shoptype
        /// and as_backtype, then opens the quantity overlay with the goods name and spec number.
        /// </summary>
        public void ManualOutOne()
        {
            string storename = sp_store.SelectedItem?.ToString();
            string li_storecode = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + storename });
            if (storename == "请选择")
            {
                MP3Sound(false);
                ShowAlter(this, "请选择盘点仓库", "提示：");
                outone_txt_location.RequestFocus();
                return;
            }
            if(IsMustLocation)
            {
                if (outone_txt_location.Text == "")
                {
                    MP3Sound(false);
                    ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码", "提示：");
                    outone_txt_location.RequestFocus();
                    return;
                }
            }

            string shop = sp_shop.SelectedItem?.ToString();
            if (shop == "请选择车间")
            {
                // Clearing the box reruns Search, which also drops batch data read from a scanned
                // label.
                txt_sarch.Text = "";
                ShowAlter(this, "请先选择车间", "提示：");
                return;
            }
            // Workshop name is mapped back to its sho_code.
            as_shoptype = SqliteHelper.ExecuteScalar("select sho_code from shop where sho_name=@sho_name", new string[] { "@sho_name=" + shop });
            string ls_backtype = sp_backtype.SelectedItem?.ToString();
            if (ls_backtype == "请选择退料类型")
            {
                txt_sarch.Text = "";
                ShowAlter(this, "请先选择退料类型", "提示：");
                return;
            }
            // Takes getmatercause from the first adt_back row whose cause equals the spinner text.
            as_backtype = adt_back.Select("cause='" + ls_backtype + "'")[0]["getmatercause"].ToString();
            DataRow dr = adt_main.Rows[ai_position];
            string gooname = dr["goo_name"]?.ToString();
            string goocode = dr["goo_code"]?.ToString();
            string specnum = dr["specnum"]?.ToString();
            // A specnum that does not parse gives 0, so the unit field shows "0"; "0.##" turns
            // 12.50 into "12.5".
            decimal.TryParse(specnum, out decimal lc_specnum);
            if (string.IsNullOrEmpty(goocode))
            {
                MP3Sound(false);
                ShowAlter(this, "未取到商品信息,\n请重新选择盘点商品", "提示：");
                txt_sarch.PostDelayed(() => { txt_sarch.RequestFocus(); }, 200);
                return;
            }
            // Only the most recently uploaded code is checked here; earlier uploads are caught by
            // ady_main in the submit handler.
            if (!string.IsNullOrEmpty(as_GooCode) && as_GooCode == goocode)
            {
                ShowAlter(this, "此品种已退料,\n请重新选择盘点商品", "提示：");
                return;
            }
            this.UIVisibility(firstcheck_layer_main, Android.Views.ViewStates.Visible);
            firstcheck_hint_title.Text = gooname;
            firstcheck_hint_unitnum.Text = lc_specnum.ToString("0.##");
            firstcheck_hint_totalnum.RequestFocus();
        }
        /// <summary>
        /// All checks, the ERP lookup and the upload start run on a new thread; UI text is changed
        /// through helpers or RunOnUiThread.
        /// </summary>
        private void Firstcheck_hint_submit_Click(object sender, EventArgs e)
        {
            new Thread(new ThreadStart(() =>
            {
                try
                {
                    //关闭录入界面
                    this.UIVisibility(firstcheck_layer_main, Android.Views.ViewStates.Gone);
                    Tools.HideKeyboard(this);
                    #region 获取录入信息

                    DataRow dr = adt_main.Rows[ai_position];
                    string gooname = dr["goo_name"]?.ToString();
                    string goocode = dr["goo_code"]?.ToString();
                    string gooNo = dr["goo_no"]?.ToString();
                    string specnum = dr["specnum"]?.ToString();
                    string gooUnit = dr["goo_unit"]?.ToString();
                    string content = dr["content"]?.ToString();

                    // Goods already uploaded in this session are refused.
                    if (ady_main.ContainsKey(goocode))
                    {
                        MP3Sound(false);
                        ShowAlter(this, string.Format("{0},已录入\n请录其他退料商品", gooname), "提示：");
                        txt_sarch.PostDelayed(() => { txt_sarch.RequestFocus(); }, 200);
                        return;
                    }
                    // Spec text is "specnum/unit content", e.g. specnum "10.00", unit "pcs",
                    // content "red" gives "10/pcs red".
                    decimal.TryParse(specnum, out decimal lc_specnum);
                    string spec = lc_specnum.ToString("0.##") + "/" + gooUnit + " " + content;
                    string storename = sp_store.SelectedItem?.ToString();
                    string storecode = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + storename });
                    if (string.IsNullOrEmpty(goocode))
                    {
                        MP3Sound(false);
                        ShowAlter(this, "未取到商品信息,\n请重新选择商品", "提示：");
                        return;
                    }
                    if (storename == "请选择")
                    {
                        MP3Sound(false);
                        ShowAlter(this, "请选择仓库", "提示：");
                        return;
                    }
                    //判断仓库是否需要管理库位
                    if(IsMustLocation)
                    {
                        if (outone_txt_location.Text == "")
                        {
                            MP3Sound(false);
                            ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码", "提示：");
                            outone_txt_location.PostDelayed(()=> { outone_txt_location.RequestFocus(); }, 200);
                            return;
                        }
                    }    

                    // Both quantities must be whole numbers of at least 1; a spec field prefilled
                    // as "12.5" fails the int parse and must be edited.
                    if (firstcheck_hint_totalnum.Text == "")
                    {
                        ShowAlter(this, "盘点数量不能为空", "提示：");
                        return;
                    }
                    if (firstcheck_hint_unitnum.Text == "")
                    {
                        ShowAlter(this, "规格数量不能为空", "提示：");
                        return;
                    }

                    if (!int.TryParse(firstcheck_hint_totalnum.Text, out int SumInt))
                    {
                        ShowAlter(this, "盘点数量不正确", "提示：");
                        return;
                    }
                    if (!int.TryParse(firstcheck_hint_unitnum.Text, out int OnceInt))
                    {
                        ShowAlter(this, "规格数量不正确", "提示：");
                        return;
                    }

                    if (SumInt < 1)
                    {
                        ShowAlter(this, "盘点数量不正确，请输入一个大于0的数", "提示：");
                        return;
                    }
                    if (OnceInt < 1)
                    {
                        ShowAlter(this, "规格数量不正确，请输入一个大于0的数", "提示：");
                        return;
                    }
                    
                    // Number of packs as a decimal, stored as piece, e.g. 25 / 10 = 2.5.
                    decimal decimal_price = decimal.Divide(SumInt, OnceInt);
                    // The input is accepted at this point, so the fields are cleared; later
                    // failures do not restore them.
                    RunOnUiThread(() =>
                    {
                        firstcheck_hint_totalnum.Text = "";
                        firstcheck_hint_unitnum.Text = "";
                        txt_sarch.PostDelayed(() => { txt_sarch.RequestFocus(); }, 200);
                    });
                    // One label per full pack plus one for a remainder, e.g. 25 / 10 gives 2 rem
                    // 5, so 3 labels with printEnd true, while 20 / 10 gives 2 labels with
                    // printEnd false.
                    int print_num = SumInt / OnceInt;
                    bool printEnd = false;
                    //判断
                    if (SumInt % OnceInt != 0)
                    {
                        print_num++;
                        printEnd = true;
                    }

                    //获取批次有效期,内部判断了二维码批次
                    if(string.IsNullOrEmpty(as_batchseq) || string.IsNullOrEmpty(as_validdate))
                    {
                        // A login check must pass before the server call; a failure stops the
                        // submit.
                        if (!IsLogin(menu))
                        {
                            return;
                        }
                        menu.ShowMessage("正在获取批次信息,请稍后...");
                        string getresult = ERPGet.GetBackCheck(storecode, as_shoptype, goocode, SumInt, print_num, out as_batchseq, out as_validdate, out ai_detailid);
                        menu.HideMessage();
                        // Any answer other than "OK" is shown as the error text and ends the
                        // submit.
                        if (getresult != "OK")
                        {
                            ShowAlter(this,getresult, "提示：");
                            return;
                        }
                    }

                    // Captures the current location text and batch fields; this object is what
                    // gets uploaded and later printed.
                    FirstcheckActivity.PrintInfo info = new FirstcheckActivity.PrintInfo
                    {
                        BatchSeq = as_batchseq,
                        ValidDate = GyConvert.of_ToDatetime(as_validdate),
                        printNum = print_num,
                        specNum = OnceInt,
                        checkNum = SumInt,
                        GooName = gooname,
                        GooNo = gooNo,
                        GooCode = goocode,
                        Spec = spec,
                        printEnd = printEnd,
                        IsSave = true,
                        piece = decimal_price,
                        store = storecode,
                        location = outone_txt_location.Text,
                        detailid = ai_detailid
                    };
                    
                    //开起线程上传
                    SaveToSqlite(info);

                    #endregion
                }
                catch (Exception ex)
                {
                    // Any exception is shown with its message and stack trace.
                    ShowAlter(this, "出现错误:" + ex.Message + ex.StackTrace, "提示：");
                }
            })).Start();
        }
        /// <summary>
        /// 打印队列二维码
        /// </summary>
        /// <param name="lb_reprint"></param>
        /// <param name="info"></param>
        private void PrintQrcode(FirstcheckActivity.PrintInfo info, bool lb_reprint = false)
        {
            //连接打印机
            string lastaddr = ErpPrint.DefaulBluetoothAddress;
            // Without a configured printer address a blocking dialog sends the user back to the
            // main screen.
            string lastName = ErpPrint.DefaultBluetoothName;
            if (string.IsNullOrEmpty(lastaddr))
            {
                AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                dialog.SetTitle("提示");
                dialog.SetMessage("未配置蓝牙打印机，无法进行初期盘点。\n" + "点击确定返回主页");
                dialog.SetNegativeButton("确定", delegate {
                    this.StartActivity(new Intent(this, typeof(MainActivity)));
                    this.Finish();
                });
                dialog.SetCancelable(false);
                UIBuilderShow(this, dialog);
                return;
            }
            // A device without a Bluetooth adapter gets a message and nothing is printed.
            ErpPrint.localAdapter = BluetoothAdapter.DefaultAdapter;
            if (ErpPrint.localAdapter == null)
            {
                menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }
            new Thread(new ThreadStart(() =>
            {
                menu.ShowMessage(string.Format("正在连接打印机{0},请稍后...", lastName));
                // A disabled adapter is switched on, then polled up to 50 times at 100 ms, so
                // about five seconds, before giving up with a dialog.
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
                    AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                    dialog.SetTitle("提示");
                    dialog.SetMessage(string.Format("无法打开蓝牙,打印机:{0}\r\n" + "点击确定返回主页", lastName));
                    dialog.SetNegativeButton("确定", delegate {
                        this.StartActivity(new Intent(this, typeof(MainActivity)));
                        this.Finish();
                    });
                    dialog.SetCancelable(false);
                    UIBuilderShow(this, dialog);
                    return;
                }

                // Each label gets a detail id one lower than the one before, e.g. 100 with 3
                // labels gives 100, 99, 98.
                int detailid = info.detailid;
                {
                    menu.ShowMessage(string.Format("正在连接打印机{0}...", ErpPrint.DefaultBluetoothName));
                    // A new printer session is opened for every print job and stored in print for
                    // PrientQrCode.
                    print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                    if (!print.Connect())
                    {
                        ShowAlter(this,print.ErrMsg, "提示：");
                        return;
                    }
                    for (int i = 0; i < info.printNum; i++)
                    {
                        menu.ShowMessage(string.Format("正在打印第{0}张...", i + 1));
                        // Every label but the last carries a full pack (specNum) and its 1-based
                        // sequence in the QR payload.
                        if (i < (info.printNum - 1))
                        {
                            int current_num = info.specNum;
                            if (info.checkNum < info.specNum)
                            {
                                current_num = info.checkNum;
                            }
                            // The payload is a key=value list ended by semicolons: id, code, num,
                            // seq, s (spec), b (batch), v (validity as yyyyMMdd).
                            string qrcode = string.Format("id={0};code={1};num={2};seq={3};s={4};b={5};v={6};"
                                , detailid, info.GooCode, current_num, i + 1
                                , info.specNum, info.BatchSeq, info.ValidDate.ToString("yyyyMMdd"));
                            PrientQrCode(info.Spec, info.GooName, info.GooNo, qrcode, info, i + 1, current_num, false);
                        }
                        else
                        {
                            // The last label carries the remainder, or a full pack when the count
                            // divides evenly, and sequence 0; e.g. 25 with spec 10 prints 10, 10,
                            // then 5 with the tail mark.
                            int current_num = info.specNum;
                            if (info.checkNum % info.specNum != 0)
                            {
                                current_num = info.checkNum % info.specNum;
                            }
                            // printEnd is set from the last label's quantity, overriding the value
                            // computed at submit.
                            if (current_num != info.specNum)
                            {
                                info.printEnd = true;
                            }
                            else
                            {
                                info.printEnd = false;
                            }
                            string qrcode = string.Format("id={0};code={1};num={2};seq={3};s={4};b={5};v={6};"
                                , detailid, info.GooCode, current_num, 0
                                , info.specNum, info.BatchSeq, info.ValidDate.ToString("yyyyMMdd"));
                       
                            PrientQrCode(info.Spec, info.GooName, info.GooNo, qrcode, info, i + 1, current_num, info.printEnd);
                        }
                        detailid--;
                    }
                    // The session is closed after the last label.
                    print.Disconnect();
                    menu.HideMessage();
                }
            })).Start();
        }
        /// <summary>
        /// 保存当前选择的商品
        /// </summary>
        /// <param name="info"></param>
        private bool SaveToSqlite(FirstcheckActivity.PrintInfo info)
        {
            // Uploads on its own thread and returns true as soon as that thread starts, so the
            // return value says nothing about the upload.
            new Thread(new ThreadStart(() =>
            {
                // A login check must pass before the upload; a failure ends the thread with
                // nothing recorded.
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage("正在上传,请稍后...");
                //主上传
                bool isSuccess = ErpSend.SendBackMater(info, as_shoptype, as_backtype);
                // On success the goods code is recorded in as_GooCode and ady_main, and a dialog
                // offers printing through PrintQrcode.
                if (isSuccess)
                {
                    menu.HideMessage();
                    as_GooCode = info.GooCode;
                    ady_main.Add(info.GooCode, info);
                    AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                    dialog.SetTitle("上传结果:");
                    dialog.SetMessage(ErpSend.Msg + "\r\n是否需要打印？");
                    dialog.SetNegativeButton("不打印",delegate{
                    });
                    dialog.SetNeutralButton("打印", delegate
                    {
                        PrintQrcode(info);
                    });
                    dialog.SetCancelable(false);
                    UIBuilderShow(this, dialog);
                }
                else
                {
                    // On failure nothing is recorded, so the same goods can be submitted again.
                    ShowAlter(this, ErpSend.Msg, "上传结果:");
                    menu.HideMessage();
                }
            })).Start();
            return true;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Stores the fixed value "outone" under "name" before the base state is saved.
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Back opens the main screen and closes this one.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // 当点击返回键时做的操作
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// Back is caught here before normal dispatch; the main screen opens on key down, and both
        /// down and up are consumed, so OnKeyDown's Back branch is not reached through this path.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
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
}
