/*
 * Drives the Android screen that records goods received into a warehouse by scanning product QR
 * codes, and later uploads the pending records. A store is picked from a spinner, and its
 * needlocation flag decides whether a location code must be scanned first. Each product scan runs
 * on a worker thread: it parses the code with ReadQRCode, checks the product in goodsno and the
 * batch quality data from ERPGet, then inserts a row with isup='N' into the local SQLite instor
 * table. Ticking the end checkbox sends the scan to an overlay where a tail quantity is typed and
 * saved with seq 0. The upload button sends every pending row through ErpSend and resets the
 * on-screen totals, which otherwise add up quantity and pieces of rows not yet uploaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Text;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using baseclass;
using ZXing;
using ZXing.Mobile;

namespace erp.print
{
    /// <summary>
    /// Screen for formal warehouse entry; it inherits the UI helpers (UIToast, UIText,
    /// UIVisibility, ShowAlter, MP3Sound, IsLogin) from BaseActivity.
    /// </summary>
    [Activity(Label = "正式入库")]
    public class InStorActivity : BaseActivity
    {
        private TitleBar menu;
        private EditText txt_sarch;
        private ImageView iv_pwdClear;
        private TextView txt_msg;
        private CheckBox cb_end;
        private TextView txt_piece;
        private TextView txt_num;
        private Spinner sp_store;
        /// <summary>
        /// Product code of the last saved scan; the tail-quantity path clears the chosen location
        /// when the next product differs from it.
        /// </summary>
        private string lastGooCode = "";
        /// <summary>
        /// Static, so one lock covers every instance of this screen; it keeps the duplicate check
        /// and the insert in ScanOne together as one step across worker threads.
        /// </summary>
        private static readonly object instorLock = new object();

        ImageView btn_scan;

        private LinearLayout outone_lay_location;
        private TextView outone_txt_location;
        private EditText outone_edit_location;
        private ImageView outone_btn_scan_location;

        /// <summary>
        /// Set by Sp_store_ItemSelected from the store's needlocation column; when true, ScanOne
        /// refuses to save until a location has been scanned.
        /// </summary>
        private bool IsMustLocation = false;


        /// <summary>
        /// The main layer and the outmany_* fields make up the tail-quantity overlay shown by
        /// ManualOutOne and read back in Outmany_hint_submit_Click.
        /// </summary>
        private RelativeLayout layer_main;
        private LinearLayout outmany_hint_layer;
        private TextView outmany_hint_text;
        private EditText outmany_hint_num;
        private TextView outmany_hint_title;
        private Button outmany_hint_cancel;
        private Button outmany_hint_submit;
        /// <summary>
        /// Wires up the title menu, the store spinner, the location and product scan inputs, the
        /// overlay and the upload button, then fills the running totals from pending rows.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.instor);



            // When the activity is restored, the saved "name" value is only shown in a toast; no
            // other state is restored.
            if (savedInstanceState != null)
            {
                String name = savedInstanceState.GetString("name");
                this.UIToast("onCreate --->  " + name);
            }


            // The four labels line up with Menu1_Click to Menu4_Click below, in the same order.
            menu = new TitleBar(this, "正式入库扫描", new string[] { "返回首页", "删除未入库记录", "删除已上传记录", "查看明细" });
            menu.Menu1_Click += (o, e) =>
            {
                StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
                Finish();
            };

            //删除未入库记录
            menu.Menu2_Click += (o, e) =>
            {
                //确认的时候弹出提示
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("确认删除未上传的记录吗?");
                // Both deletions run only from the confirm button; the dialog is not cancelable,
                // so the user has to pick one of the two buttons.
                builder.SetNegativeButton("确定", (a, b) => //可设置多个按钮
                {
                    // Counting first lets the user see a distinct message when there is nothing
                    // pending, rather than a delete that touches no rows.
                    int count = SqliteHelper.ExecuteScalarNum("select count(*) from instor where isup='N'");
                    if (count <= 0)
                    {
                        ShowAlter(this, "没有未上传单据");
                        return;
                    }

                    // A negative return from ExecuteNonQuery is treated as failure; zero or more
                    // rows counts as success.
                    int irecord = SqliteHelper.ExecuteNonQuery("delete from instor where isup='N'");
                    if (irecord < 0)
                    {
                        ShowAlter(this, "删除失败");
                    }
                    else
                    {
                        ShowAlter(this, "删除成功");
                    }
                });
                builder.SetNeutralButton("取消", (a, b) => //可设置多个按钮
                {
                    return;
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            };

            //删除已上传记录
            menu.Menu3_Click += (o, e) =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("确认删除未已传的记录吗?");
                builder.SetNegativeButton("确定", (a, b) => //可设置多个按钮
                {
                    // Same flow as the menu above, but for rows whose isup is anything other than
                    // 'N', i.e. rows already uploaded.
                    int count = SqliteHelper.ExecuteScalarNum("select count(*) from instor where isup<>'N'");
                    if (count <= 0)
                    {
                        ShowAlter(this, "没有未已传单据");
                        return;
                    }

                    int irecord = SqliteHelper.ExecuteNonQuery("delete from instor where isup<>'N'");
                    if (irecord < 0)
                    {
                        ShowAlter(this, "删除失败");
                    }
                    else
                    {
                        ShowAlter(this, "删除成功");
                    }
                });
                builder.SetNeutralButton("取消", (a, b) => //可设置多个按钮
                {
                    return;
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            };

            //查看明细
            menu.Menu4_Click += (o, e) =>
            {
                // BillDetailActivity gets the table name to list and the name of this screen
                // through the bundle.
                Android.Content.Intent intent = new Android.Content.Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("title", "查看入库扫描单明细");
                bundle.PutString("tablename", "instor");
                bundle.PutString("lastActivity", "InStorActivity");
                intent.PutExtras(bundle);
                intent.SetClass(this, typeof(BillDetailActivity));
                StartActivity(intent);
            };

            menu.Back_Click += (o, e) =>
            {
                StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
                Finish();
            };

            txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            Button btn_clear = FindViewById<Button>(Resource.Id.btn_clear);
            Button btn_submit = FindViewById<Button>(Resource.Id.btn_submit);


            sp_store = FindViewById<Spinner>(Resource.Id.sp_store);

            cb_end = FindViewById<CheckBox>(Resource.Id.cb_end);
            txt_piece = FindViewById<TextView>(Resource.Id.txt_piece);
            txt_num = FindViewById<TextView>(Resource.Id.txt_num);
            txt_msg = FindViewById<TextView>(Resource.Id.txt_msg);



            // Reads the store name saved as the default by Sp_store_ItemSelected, so the last
            // chosen store is preselected next time.
            string ls_store = MysysSet.of_GetMySysSet("instor", "defaultstor");
            int store_id = -1;
            DataTable dt_store = SqliteHelper.ExecuteDataTable("select sto_name from store where sto_name not like '%待检%'");

            var dataSource = new List<string>();
            dataSource.Add("请选择");
            foreach (DataRow drr in dt_store.Rows)
            {
                dataSource.Add(drr["sto_name"].ToString().Trim());
                if (drr["sto_name"].ToString().Trim() == ls_store)
                {
                    // Adds one because the spinner list starts with the "请选择" placeholder; for
                    // example a match on the third store row (index 2) selects spinner position 3.
                    store_id = dt_store.Rows.IndexOf(drr) + 1;
                }
            }

            sp_store.Adapter = new SpinnerAdapter(this, dataSource.ToArray());
            sp_store.ItemSelected += Sp_store_ItemSelected;
            // If the saved name no longer matches any store, store_id stays -1 and the spinner
            // stays on the placeholder.
            if (store_id != -1)
            {
                sp_store.SetSelection(store_id);
            }



            layer_main = FindViewById<RelativeLayout>(Resource.Id.layer_main);
            outmany_hint_layer = FindViewById<LinearLayout>(Resource.Id.outmany_hint_layer);
            outmany_hint_text = FindViewById<TextView>(Resource.Id.outmany_hint_text);
            outmany_hint_num = FindViewById<EditText>(Resource.Id.outmany_hint_num);
            outmany_hint_title = FindViewById<TextView>(Resource.Id.outmany_hint_title);
            outmany_hint_cancel = FindViewById<Button>(Resource.Id.outmany_hint_cancel);
            outmany_hint_submit = FindViewById<Button>(Resource.Id.outmany_hint_submit);

            //避免它的Click传to扫码界面
            layer_main.Click += (object sender, EventArgs e) =>
            {
                return;
            };

            outmany_hint_cancel.Click += (object sender, EventArgs e) =>
            {
                UIVisibility(layer_main, ViewStates.Gone);
            };

            outmany_hint_submit.Click += Outmany_hint_submit_Click;


            outone_lay_location = FindViewById<LinearLayout>(Resource.Id.outone_lay_location);
            outone_txt_location = FindViewById<TextView>(Resource.Id.outone_txt_location);
            outone_edit_location = FindViewById<EditText>(Resource.Id.outone_edit_location);
            outone_btn_scan_location = FindViewById<ImageView>(Resource.Id.outone_btn_scan_location);

            // AfterCount greater than 1 means several characters arrived in one change, as a
            // hardware scanner inputs them, so the location is processed at once; typed single
            // characters wait for Enter.
            outone_edit_location.TextChanged += (o, e) =>
            {
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation();
                }
            };
            // Handled is set only for Enter, so other keys still reach the edit box; Enter submits
            // the typed location.
            outone_edit_location.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanLocation();
                }
            };

            // Camera scan for the location code; its text is passed to ScanLocation, which puts it
            // through the same parsing as typed input.
            outone_btn_scan_location.Click += async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");

                ZXing.Mobile.MobileBarcodeScanner barcodeScanner = new ZXing.Mobile.MobileBarcodeScanner();
                ZXing.Result result;

                result = await barcodeScanner.Scan();

                menu.HideMessage();

                // A null result means the scan was cancelled; an empty text is ignored with no
                // message.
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



            btn_submit.Click += Btn_submit_Click;

            // The clear icon and the clear button both empty the product input and hide the icon
            // and the keyboard.
            iv_pwdClear.Click += (o, e) =>
            {
                UIVisibility(iv_pwdClear, ViewStates.Gone);
                txt_sarch.Text = "";

                Tools.HideKeyboard(this);
            };

            // The icon is shown once there is text; clearing the text here does not hide it, the
            // clear actions and ScanOne do that.
            txt_sarch.TextChanged += (o, e) =>
            {
                if (txt_sarch.Text != "")
                {
                    RunOnUiThread(() =>
                        UIVisibility(iv_pwdClear, ViewStates.Visible));
                }
            };

            btn_clear.Click += (o, e) =>
            {
                txt_sarch.Text = "";

                Tools.HideKeyboard(this);

                UIVisibility(iv_pwdClear, ViewStates.Gone);
            };

            // Enter in the product input starts ScanOne on the typed text.
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanOne();
                }
            };

            btn_scan = FindViewById<ImageView>(Resource.Id.btn_scan);


            // The ZXing scanner is initialised once with the application before either camera
            // button can start a scan.
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            btn_scan.Click += async (o, e) =>
            {


                menu.ShowMessage("正在调起扫描程序,请稍后...");

                ZXing.Mobile.MobileBarcodeScanner barcodeScanner = new ZXing.Mobile.MobileBarcodeScanner();
                ZXing.Result result;

                result = await barcodeScanner.Scan();

                menu.HideMessage();

                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }

                if (!string.IsNullOrEmpty(result.Text))
                {
                    ScanOne(result.Text);
                }

            };


            // Both sums cover only rows with isup='N', the same rows the upload sends, so the
            // counters match what is waiting to be uploaded.
            string GooQty = SqliteHelper.ExecuteScalar("select sum(num) from instor where isup='N'");
            string GooPiece = SqliteHelper.ExecuteScalar("select sum(piece) from instor where isup='N'");

            Decimal dec_gooqty = 0;
            Decimal dec_goopiece = 0;
            // TryParse leaves the value at 0 when the scalar does not parse, so an empty table
            // shows 0 on both counters.
            Decimal.TryParse(GooQty, out dec_gooqty);
            Decimal.TryParse(GooPiece, out dec_goopiece);

            txt_num.Text = dec_gooqty.ToString("0.#");
            txt_piece.Text = dec_goopiece.ToString("0.#");

        }


        /// <summary>
        /// Runs whenever a store is chosen; it decides whether a location is required, shows or
        /// hides the location row, and saves the choice as the default.
        /// </summary>
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            IsMustLocation = false;

            // The store name is looked up to get its code, and the code is used to read
            // needlocation.
            string ls_sto_name = sp_store.SelectedItem?.ToString();

            if (ls_sto_name == "请选择")
            {
                UIVisibility(outone_lay_location, ViewStates.Gone);
                return;
            }

            //如果当前仓是管理库位，则进出仓必须录入库位。
            //首先按名称获得仓库仓code
            string Store_code = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + ls_sto_name });


            //首先根据编号查到needlocation  为Y管理库位
            string ls_needlocation = SqliteHelper.ExecuteScalar("select needlocation from store where sto_code=@code", new string[] { "@code=" + Store_code });
            // The flag is trimmed and upper-cased, so " y" counts as "Y"; a null or empty value
            // leaves the location optional.
            if (!string.IsNullOrEmpty(ls_needlocation))
            {
                ls_needlocation = ls_needlocation.Trim().ToUpper();
            }

            if (ls_needlocation == "Y")
            {
                IsMustLocation = true;

                // Focus moves to the location input after 200 ms, once the row has been made
                // visible, so a scanner's next input lands there.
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
            //默认库位置为空
            outone_txt_location.Text = "";


            // The name is saved even when no location is required; the placeholder never gets here
            // because of the early return.
            MysysSet.of_SetMySysSet("instor", "defaultstor", ls_sto_name, "");



        }


        /// <summary>
        /// Saves a tail quantity typed in the overlay for the QR code kept in the Tag of
        /// outmany_hint_num.
        /// </summary>
        private void Outmany_hint_submit_Click(object sender, EventArgs e)
        {

            if (outmany_hint_num.Text == "")
            {
                ShowAlter(this, "数量不能为空");
                return;
            }
            int i_num = 0;
            // The quantity has to be a whole number; text such as "2.5" is refused before the
            // overlay is closed.
            if (!int.TryParse(outmany_hint_num.Text.Trim(), out i_num))
            {
                ShowAlter(this, "数量不正确");
                return;
            }
            UIVisibility(layer_main, ViewStates.Gone);
            Tools.HideKeyboard(this);

            // Tag was set by ManualOutOne to the raw scan text, so the QR code is parsed again
            // here rather than passed in.
            var qrcode = (String)outmany_hint_num.Tag;

            //********解析二维码
            System.Collections.Hashtable hs_qr = new System.Collections.Hashtable();
            // ReadGoods fills the hashtable; missing keys come back as null through the ?. calls
            // below.
            ReadQRCode.ReadGoods(qrcode, out hs_qr);
            Decimal dec_piece = Decimal.One;
            //读到的方式
            string ls_id = hs_qr["id"]?.ToString();
            string ls_gooCode = hs_qr["code"]?.ToString();
            string ls_goonum = hs_qr["num"]?.ToString();
            string ls_goonseq = hs_qr["seq"]?.ToString();
            string ls_goonspecnum = hs_qr["specnum"]?.ToString();

            string ls_goobatchseq = hs_qr["batchseq"]?.ToString();

            string ls_goovaliddate = hs_qr["validdate"]?.ToString();

            int i_specNum = 0;
            int.TryParse(ls_goonspecnum, out i_specNum);
            // Pieces are the typed quantity divided by the per-carton count from the QR code; for
            // example 30 units with specnum 12 give 2.5 pieces.
            dec_piece = (decimal)i_num / i_specNum;




            //如果是尾数，不能重复录入
            int count_qr = SqliteHelper.ExecuteScalarNum("select sum(num) from instor where id=@id and seq=0", new string[] { "@id=" + ls_id });
            // Only one tail row is allowed per id: any seq-0 row for this id with a positive total
            // quantity blocks a second entry.
            if (count_qr > 0)
            {
                ShowAlter(this, "当前产品已录过尾数, 不能重复录入");
                return;
            }
            //************解析二维码


            //获取仓库的仓码
            string ls_store = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + sp_store.SelectedItem?.ToString() });


            // The tail row takes its store and location from the current screen state, as in
            // ScanOne.
            Sqlite_create_sql insert_sql = new Sqlite_create_sql("instor");
            insert_sql.of_AddCol("id", ls_id);
            insert_sql.of_AddCol("code", ls_gooCode);
            insert_sql.of_AddCol("num", i_num);
            insert_sql.of_AddCol("piece", dec_piece);
            // seq 0 marks the row as a tail quantity, which keeps it apart from full-carton rows
            // that ScanOne checks with seq<>0.
            insert_sql.of_AddCol("seq", 0);
            insert_sql.of_AddCol("insdate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            insert_sql.of_AddCol("isup", "N");
            insert_sql.of_AddCol("store", ls_store);
            insert_sql.of_AddCol("location", outone_txt_location.Text);
            insert_sql.of_AddCol("batchseq", ls_goobatchseq);
            insert_sql.of_AddCol("validdate", ls_goovaliddate);
            insert_sql.of_execute();

            // Switching to another product clears the location, so the next save in a
            // location-managed store needs a new location scan.
            if (lastGooCode != "" && lastGooCode != ls_gooCode)
            {
                outone_txt_location.Text = "";
            }

            lastGooCode = ls_gooCode;

            // The counters are updated by adding to their shown text rather than by summing the
            // table again.
            txt_num.Text = (Decimal.Parse(txt_num.Text) + i_num).ToString("0.#");
            txt_piece.Text = (Decimal.Parse(txt_piece.Text) + dec_piece).ToString("0.#");


            MP3Sound(true);

        }

        /// <summary>
        /// 尾数点击“扫描”之后调用的
        /// </summary>
        /// <param name="qrcode"></param>
        public void ManualOutOne(string qrcode, string as_name)
        {

            // Shows the tail-quantity overlay titled with the product name, empties the quantity
            // box and stores the QR text in its Tag for Outmany_hint_submit_Click.
            UIVisibility(layer_main, ViewStates.Visible);
            // 开启输入框  让其全屏

            outmany_hint_title.Text = as_name;
            //数据归空
            outmany_hint_num.Text = "";

            outmany_hint_num.Tag = qrcode;
        }

        /// <summary>
        /// Processes a location code, either passed from the camera or already typed, and shows it
        /// in outone_txt_location when it parses.
        /// </summary>
        private void ScanLocation(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                outone_edit_location.Text = scantext;
            }
            // Empty input returns with nothing changed, so an earlier location stays in place.
            if (outone_edit_location.Text.Trim() == "") return;

            // Both the input and the shown location are cleared before parsing, so a code that
            // fails leaves no location set, and ScanOne will then block saving in a
            // location-managed store.
            string txt_location = outone_edit_location.Text.Trim();
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";

            Tools.HideKeyboard(this);




            //*****解析库位码
            if (!ReadQRCode.ReadLocation(txt_location))
            {
                // On failure the error text set by ReadQRCode.ReadLocation is shown together with
                // the failure sound.
                MP3Sound(false);
                ShowAlter(this, ReadQRCode.ErrStr);
                return;
            }
            //*****解析库位码

            MP3Sound(true);


            // The accepted location is kept in the label; ScanOne and the tail path read it from
            // there into the location column.
            outone_txt_location.Text = txt_location;

            //返回之后回到焦点
            txt_sarch.RequestFocus();

        }

        /// <summary>
        /// 扫描货品二维码
        /// </summary>
        /// <param name="scantext"></param>
        private void ScanOne(string scantext = "")
        {
            // Camera text is copied into the input first, so typed and scanned codes take the same
            // path from here.
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }



            // Empty input just hides the clear icon and the keyboard.
            if (txt_sarch.Text.Trim() == "")
            {
                RunOnUiThread(() => UIVisibility(iv_pwdClear, ViewStates.Gone));
                Tools.HideKeyboard(this);
                return;
            }
            // The text and the end-checkbox state are read on the UI thread before the worker
            // starts, and both are reset at once so the next scan starts clean.
            string ls_sarch = txt_sarch.Text.Trim();
            bool lb_end = cb_end.Checked;

            txt_sarch.Text = "";
            cb_end.Checked = false;


            //先判断仓库是否选为空了
            string ls_storename = sp_store.SelectedItem?.ToString();
            // These checks run before any parsing, so no QR code is read while the store or a
            // required location is missing.
            if (ls_storename == "请选择")
            {
                MP3Sound(false);
                ShowAlter(this, "请选择进仓仓库");
                txt_sarch.RequestFocus();
                return;
            }

            if (IsMustLocation == true)
            {
                if (outone_txt_location.Text == "")
                {
                    MP3Sound(false);
                    ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码");
                    outone_txt_location.RequestFocus();
                    return;
                }
            }


            // Parsing, the SQLite lookups, the server batch query and the insert all run on this
            // worker thread; UI changes go through RunOnUiThread or the UIText and UIVisibility
            // helpers.
            new Thread(new ThreadStart(() =>
            {
                Hashtable hs_qr = new Hashtable();
                //*******解析二维码
                ReadQRCode.ReadGoods(ls_sarch, out hs_qr);
                // A non-empty ErrStr after ReadGoods means the QR text could not be read as a
                // product code.
                if (ReadQRCode.ErrStr != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                        Tools.HideKeyboard(this);
                        txt_sarch.RequestFocus();
                    });
                    MP3Sound(false);
                    ShowAlter(this, ReadQRCode.ErrStr);
                    return;
                }
                //*******解析二维码




                //获取仓库的仓码
                string ls_store = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", new string[] { "@name=" + ls_storename });

                //读到的方式
                string ls_id = hs_qr["id"]?.ToString();
                // Fields read from the QR code; id identifies the batch line and code the product.
                string ls_gooCode = hs_qr["code"]?.ToString();
                string ls_goonum = hs_qr["num"]?.ToString();
                string ls_goonseq = hs_qr["seq"]?.ToString();
                string ls_goonspecnum = hs_qr["specnum"]?.ToString();
                string ls_goobatchseq = hs_qr["batchseq"]?.ToString();
                string ls_goovaliddate = hs_qr["validdate"]?.ToString();


                //将num seq 数据进行转换
                decimal dec_num = 0;
                int i_seq = 0;
                int i_specNum = 0;

                // id, code, num and seq must be present, num must parse as a decimal, and seq and
                // specnum as integers; any miss rejects the scan with one format message.
                if (string.IsNullOrEmpty(ls_id) || string.IsNullOrEmpty(ls_gooCode) || string.IsNullOrEmpty(ls_goonum) || string.IsNullOrEmpty(ls_goonseq)
                    || !Decimal.TryParse(ls_goonum, out dec_num) || !int.TryParse(ls_goonseq, out i_seq) || !int.TryParse(ls_goonspecnum, out i_specNum))
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                        Tools.HideKeyboard(this);
                        txt_sarch.RequestFocus();
                    });
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码格式不正确,请重新扫描");
                    return;
                }

                // This piece value is only a first figure; it is recalculated below from the batch
                // quantity before the insert.
                Decimal dec_piece = dec_num / i_specNum;

                string ls_sql = "select goo_code,goo_no,goo_name,goo_unit,spec,content from goodsno where goo_code=@goo_code";
                //查找码值是否存在
                DataTable dt_check = new DataTable();
                dt_check = SqliteHelper.ExecuteDataTable(ls_sql, new string[] { "@goo_code=" + ls_gooCode });

                // Exactly one goodsno row must match the code; zero or several matches both count
                // as not found.
                if (dt_check != null && dt_check.Rows.Count == 1)
                {
                    UIText(txt_msg, "规格:1*" + i_specNum.ToString() + " " + dt_check.Rows[0]["goo_name"]?.ToString());
                }
                else
                {
                    MP3Sound(false);
                    ShowAlter(this, "未找到该二维码对应的产品资料,code:" + ls_gooCode);

                    RunOnUiThread(() => txt_sarch.RequestFocus());

                    return;
                }

                /**
                1、根据二维码中的id去批次表中获得检验字段（ISQUALITY）、通知单号（NOTICENUM）、货号（GOOCODE）。
                2、判断从批次表中获得的货号是否和二维码中一致，不一致的提示：该二维码信息与质检表不对应！，阻断后续动作
                3、判断ISQUALITY的值是否等于X，是的话提示：此二维码质检不合格，不允许进仓！，阻断后续动作，ISQUALITY不为Y时，提示：此二维码未质检，不允许进仓！,阻断后续动作，ISQUALITY=Y时继续
                **/
                System.Data.DataTable dtcontent = new System.Data.DataTable();
                // Login is checked before the batch query to the server; on failure the scan is
                // dropped.
                if (!IsLogin(menu))
                {
                    return;
                }

                //说明：无论是在线还是离线，都需要从服务端获取，只能当前批次的质检资料在本地文件，其它批次的质检信息并没有保存到本地文件，因此需要从服务端获取。
                //在线和离线的区别在于服务器地址不同

                string doContent = ERPGet.GetBatchFind(ls_id, out dtcontent);
                // GetBatchFind returns "OK" on success; any other string is the error text shown
                // with the id.
                if (doContent != "OK")
                {
                    MP3Sound(false);
                    ShowAlter(this, doContent + "\r\nid:" + ls_id);
                    RunOnUiThread(() => txt_sarch.RequestFocus());
                    return;
                }
                if (dtcontent == null || dtcontent.Rows.Count == 0)
                {
                    MP3Sound(false);
                    ShowAlter(this, "质检表中未找到该二维码信息,\nid:" + ls_id);
                    RunOnUiThread(() => txt_sarch.RequestFocus());
                    return;
                }

                // Only the first returned row is used for the product code, quality flag and
                // noticenum.
                string ls_dogoo = baseclass.gydatatable.of_GetData(dtcontent, 0, "goo_code");
                string ls_isquality = baseclass.gydatatable.of_GetData(dtcontent, 0, "isquality");
                string ls_noticenum = baseclass.gydatatable.of_GetData(dtcontent, 0, "noticenum");

                if (!string.IsNullOrEmpty(ls_isquality))
                {
                    ls_isquality = ls_isquality.ToUpper().Trim();
                }

                // The code from the batch data must equal the code in the QR code, so a label
                // printed for another product is refused.
                if (ls_dogoo != ls_gooCode)
                {
                    MP3Sound(false);
                    ShowAlter(this, string.Format("此二维码信息与质检表不对应,\nid:{0}, code:{1}", ls_id, ls_dogoo));
                    RunOnUiThread(() => txt_sarch.RequestFocus());
                    return;
                }

                // "X" means failed inspection; any value other than "Y", including empty, means
                // not yet inspected, and both block entry.
                if (ls_isquality == "X")
                {
                    MP3Sound(false);
                    ShowAlter(this, string.Format("此二维码质检不合格，不允许进仓,\nid:{0}", ls_id));
                    RunOnUiThread(() => txt_sarch.RequestFocus());
                    return;
                }

                if (ls_isquality != "Y")
                {
                    MP3Sound(false);
                    ShowAlter(this, string.Format("此二维码未质检，不允许进仓,\nid:{0}", ls_id));
                    RunOnUiThread(() => txt_sarch.RequestFocus());
                    return;
                }


                //如果为最后尾数
                if (lb_end == true)
                {
                    // With the end checkbox ticked the row is not saved here; the overlay asks for
                    // the tail quantity and Outmany_hint_submit_Click saves it.
                    string ls_gooname = dt_check.Rows[0]["goo_name"]?.ToString();
                    RunOnUiThread(() => ManualOutOne(ls_sarch, ls_gooname));
                    return;

                }

                //查询是否有满足是不是ID  里面的seq=0的话，那么继续追加，if seq = 一样的数，那么不进行保存知道tag

                decimal dec_specnum;
                // Holding the lock over the duplicate count and the insert stops two quick scans
                // of the same code from both passing the check.
                lock (instorLock)
                {
                // Only full-carton rows (seq not 0) count as duplicates, so a tail row for the
                // same id does not block a carton scan.
                int count_id = SqliteHelper.ExecuteScalarNum("select count(*) from instor where id=@id and seq<>0", new string[] { "@id=" + ls_id });
                if (count_id > 0)
                {
                    MP3Sound(false);
                    ShowAlter(this, "此二维码对应的品种已经扫描,不能重复扫描");
                    RunOnUiThread(() => txt_sarch.RequestFocus());
                    return;
                }

                // The saved quantity comes from noticenum in the batch data, not from num in the
                // QR code; pieces are that quantity over specnum, for example 120 over 12 gives 10
                // pieces.
                decimal.TryParse(ls_noticenum, out dec_specnum);
                dec_piece = dec_specnum / i_specNum;

                //生成数量等信息
                Sqlite_create_sql insert_sql = new Sqlite_create_sql("instor");
                insert_sql.of_AddCol("id", ls_id);
                insert_sql.of_AddCol("code", ls_gooCode);
                insert_sql.of_AddCol("num", dec_specnum);
                insert_sql.of_AddCol("piece", dec_piece);
                // The seq from the QR code is stored as is; the duplicate check above relies on it
                // not being 0.
                insert_sql.of_AddCol("seq", i_seq);
                insert_sql.of_AddCol("insdate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));




                insert_sql.of_AddCol("isup", "N");
                insert_sql.of_AddCol("store", ls_store);
                // The location is empty when the store does not manage locations.
                insert_sql.of_AddCol("location", outone_txt_location.Text);

                insert_sql.of_AddCol("batchseq", ls_goobatchseq);
                insert_sql.of_AddCol("validdate", ls_goovaliddate);

                insert_sql.of_execute();
                }


                // Unlike the tail path, a full-carton scan updates lastGooCode but leaves the
                // location as it is.
                lastGooCode = ls_gooCode;

                // Totals are added to the shown values through UIText, matching how the tail path
                // updates them.
                UIText(txt_num, (Decimal.Parse(txt_num.Text) + dec_specnum).ToString("0.#"));
                UIText(txt_piece, (Decimal.Parse(txt_piece.Text) + dec_piece).ToString("0.#"));


                MP3Sound(true);

                //扫描成功之后应该清空搜索栏
                RunOnUiThread(() => UIVisibility(iv_pwdClear, ViewStates.Gone));
                Tools.HideKeyboard(this);

                RunOnUiThread(() => txt_sarch.RequestFocus());


            })).Start();
        }

        /// <summary>
        /// Uploads all pending rows; the count check runs on the UI thread and the upload itself on
        /// a worker thread.
        /// </summary>
        private void Btn_submit_Click(object sender, EventArgs e)
        {
            // With no rows marked isup='N' the upload is skipped with a failure sound and a
            // message.
            int count = SqliteHelper.ExecuteScalarNum("select count(*) from instor where isup='N'");
            if (count <= 0)
            {
                MP3Sound(false);
                ShowAlter(this, "没有需要上传的数据");
                Tools.HideKeyboard(this);
                return;
            }

            // Login is checked on the worker thread before the progress message is shown.
            new Thread(new ThreadStart(() =>
            {
                if (!IsLogin(menu))
                {
                    return;
                }

                menu.ShowMessage("正在上传,请稍后...");

                // Counters reset only when SendInStore returns true; the result message from
                // ErpSend.Msg is shown either way.
                if (ErpSend.SendInStore())
                {
                    RunOnUiThread(() =>
                    {
                        txt_num.Text = "0";
                        txt_piece.Text = "0";
                    });
                }

                ShowAlter(this, ErpSend.Msg, "上传结果:");

                menu.HideMessage();

            })).Start();
        }




        /// <summary>
        /// 屏蔽物理键盘
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Back opens the main screen and finishes this one; the key still goes on to the base
            // handler.
            if (keyCode == Keycode.Back)
            {
                StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Back is caught here on key down, returns to the main screen and is marked handled, so
        /// the base dispatch does not see that event.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }


    }
}
