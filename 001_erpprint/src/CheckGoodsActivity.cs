/*
 * Runs a stock-count screen where goods codes are scanned into a local SQLite table and later
 * uploaded. On start, check asks ERPGet for open counts and lets the user pick a store; that
 * choice sets as_period, as_stockcode and IsMustLocation and loads the pending totals.
 * ScanLocation fills the location label, and ScanOne parses a goods code into the as_* fields and
 * li_specnum, then enables the entry controls. Btn_save_Click reads that shared state to insert
 * one checkgoods row with isup 'N', then disables the controls until the next scan.
 * Btn_submit_Click sends the pending rows for the chosen period and store through ErpSend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using baseclass;

namespace erp.print
{
    [Activity(Label = "盘点扫描")]
    public class CheckGoodsActivity : BaseActivity
    {
        private TitleBar menu;

        private EditText txt_sarch;

        private ImageView iv_pwdClear;

        private TextView txt_msg;

        private TextView txt_piece;

        private TextView txt_num;

        private Button btn_save;

        private EditText ext_piece;

        private EditText ext_num;

        private CheckBox ccb_bulk;

        private ImageView btn_scan;

        private Spinner sp_store;

        private LinearLayout outone_lay_location;

        private TextView outone_txt_location;

        private EditText outone_edit_location;

        private ImageView outone_btn_scan_location;

        /// <summary>
        /// Set from the chosen store's needlocation column; when true, Btn_save_Click refuses to
        /// save until a location has been scanned.
        /// </summary>
        private bool IsMustLocation;

        /// <summary>
        /// Count period from the chosen store row; it is written to the "no" column of every saved
        /// row and filters the totals, the duplicate check on save and the upload.
        /// </summary>
        private string as_period;

        /// <summary>
        /// Set by ScanOne from the parsed code; it keys the duplicate checks together with as_seq.
        /// </summary>
        private string as_id;

        private string as_code;

        /// <summary>
        /// Sequence from the scanned code; both ScanOne and Btn_save_Click replace it with "-1"
        /// when the ccb_bulk box is checked.
        /// </summary>
        private string as_seq;

        private string as_batchseq;

        private string as_validdate;

        /// <summary>
        /// Stock code of the chosen store, passed with as_period to ErpSend.SendCheckGoods on
        /// upload.
        /// </summary>
        private string as_stockcode;

        /// <summary>
        /// Per-piece count parsed in ScanOne; Btn_save_Click multiplies the entered piece count by
        /// it.
        /// </summary>
        private int li_specnum;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.activity_check_goods);
            // A restored state only produces a toast with its "name" entry; no fields are rebuilt
            // from it.
            if (savedInstanceState != null)
            {
                string msg = savedInstanceState.GetString("name");
                this.UIToast("onCreate --->  " + msg);
            }
            this.menu = new TitleBar(this, "库存盘点", new string[]
            {
                "刷新盘点信息",
                "返回首页"
            });
            // The first menu item reruns the store check with lb_force true, which leaves the
            // refresh entry out of the store list.
            this.menu.Menu1_Click += delegate(object o, EventArgs e)
            {
                this.check(true);
            };
            this.menu.Menu2_Click += delegate(object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            this.menu.Back_Click += delegate(object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            this.txt_sarch = base.FindViewById<EditText>(Resource.Id.txt_sarch);
            this.iv_pwdClear = (ImageView)this.FindViewById(Resource.Id.iv_clear);
            Button btn_clear = base.FindViewById<Button>(Resource.Id.btn_clear);
            Button pie_scan = base.FindViewById<Button>(Resource.Id.btn_queue);
            this.txt_piece = base.FindViewById<TextView>(Resource.Id.txt_piece);
            this.txt_num = base.FindViewById<TextView>(Resource.Id.txt_num);
            this.btn_save = base.FindViewById<Button>(Resource.Id.btn_save);

            this.ext_piece = base.FindViewById<EditText>(Resource.Id.ext_piece);
            this.ext_num = base.FindViewById<EditText>(Resource.Id.ext_num);
            this.ccb_bulk = base.FindViewById<CheckBox>(Resource.Id.ccb_bulk);

            // Saving and quantity entry stay disabled until ScanOne accepts a goods code, so a
            // save cannot run before the as_* fields are filled.
            this.btn_save.Enabled = false;
            this.ext_piece.Enabled = false;
            this.ext_num.Enabled = false;
            this.txt_msg = base.FindViewById<TextView>(Resource.Id.txt_msg);

            this.sp_store = base.FindViewById<Spinner>(Resource.Id.sp_store);

            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application); //初始化扫描控件

            outone_lay_location = base.FindViewById<LinearLayout>(Resource.Id.outone_lay_location);
            outone_txt_location = base.FindViewById<TextView>(Resource.Id.outone_txt_location);
            outone_edit_location = base.FindViewById<EditText>(Resource.Id.outone_edit_location);
            outone_btn_scan_location = base.FindViewById<ImageView>(Resource.Id.outone_btn_scan_location);
            // Scanning is triggered only when more than one character arrives in a single change,
            // such as pasted or injected scanner input; ordinary typing waits for Enter.
            outone_edit_location.TextChanged += delegate (object o, Android.Text.TextChangedEventArgs e)
            {
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    this.ScanLocation();
                }
            };
            outone_edit_location.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                // Only Enter is marked handled, so other keys still reach the text field.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    this.ScanLocation();
                }
            };
            // The camera scanner is awaited on the UI thread; a null result means the user
            // cancelled, and an empty text is ignored.
            outone_btn_scan_location.Click += async delegate (object o, EventArgs e)
            {
                this.menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                var result = await scanner.Scan();
                this.menu.HideMessage();
                if (result == null)
                {
                    this.UIToast("取消了扫描");
                    return;
                }
                if (!string.IsNullOrEmpty(result.Text))
                {
                    this.ScanLocation(result.Text);
                }
            };

            pie_scan.Click += this.Btn_submit_Click;
            this.btn_save.Click += this.Btn_save_Click;
            this.iv_pwdClear.Click += delegate (object o, EventArgs e)
            {
                this.UIVisibility(this.iv_pwdClear, ViewStates.Gone);
                this.txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            // The clear icon is shown whenever the search text is not empty; it is hidden again by
            // the clear actions and by ScanOne.
            this.txt_sarch.TextChanged += delegate (object o, Android.Text.TextChangedEventArgs e)
            {
                if (this.txt_sarch.Text != "")
                {
                    base.RunOnUiThread(delegate
                    {
                        this.UIVisibility(this.iv_pwdClear, ViewStates.Visible);
                    });
                }
            };
            btn_clear.Click += delegate (object o, EventArgs e)
            {
                this.txt_sarch.Text = "";
                Tools.HideKeyboard(this);
                this.UIVisibility(this.iv_pwdClear, ViewStates.Gone);
            };
            // Enter runs ScanOne with an empty argument, so it reads whatever is already in the
            // search field.
            this.txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    this.ScanOne("");
                }
            };

            btn_scan = base.FindViewById<ImageView>(Resource.Id.btn_scan);
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application); //初始化扫描控件

            // Same camera flow as the location button, but the result goes to ScanOne as a goods
            // code.
            btn_scan.Click += async delegate (object o, EventArgs e)
            {
                this.menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                var result = await scanner.Scan();
                this.menu.HideMessage();
                if (result == null)
                {
                    this.UIToast("取消了扫描");
                    return;
                }
                if (!string.IsNullOrEmpty(result.Text))
                {
                    this.ScanOne(result.Text);
                }
            };

            // The first check runs with lb_force false, so the store list also offers the refresh
            // entry.
            this.check(false);
        }
        /// <summary>
        /// 扫描库位
        /// </summary>
        /// <param name="scantext"></param>
        private void ScanLocation(string scantext = "")
        {
            // A non-empty argument from the camera replaces the field text; the Enter and
            // text-change paths pass nothing and use the typed text.
            if (!string.IsNullOrEmpty(scantext))
            {
                this.outone_edit_location.Text = scantext;
            }
            if (this.outone_edit_location.Text.Trim() == "")
            {
                return;
            }
            // The field and the label are both cleared before validation, so a rejected code
            // leaves no location set and a save in a location-required store is blocked.
            string locationcode = this.outone_edit_location.Text.Trim();
            this.outone_edit_location.Text = "";
            this.outone_txt_location.Text = "";

            Tools.HideKeyboard(this);
            // On failure ReadQRCode.ErrStr holds the message shown to the user.
            if (!ReadQRCode.ReadLocation(locationcode))
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                return;
            }
            MP3Sound(true);
            this.outone_txt_location.Text = locationcode;
            // After a valid location, focus moves to the goods search field so the next scan goes
            // there.
            this.txt_sarch.RequestFocus();
        }
        /// <summary>
        /// Runs on a worker thread: ERPGet.CheckGoods returns "OK" and a table of open counts, or
        /// an error text that produces a non-cancelable dialog whose button opens MainActivity.
        /// </summary>
        private void check(bool lb_force = false)
        {
            new Thread(delegate ()
            {
                this.menu.ShowMessage("正在检查,请稍后");
                DataTable ldt_rc = new DataTable();
                string msg = ERPGet.CheckGoods(out ldt_rc);
                if (msg != "OK")
                {
                    this.menu.HideMessage();
                    AlertDialog.Builder clickDialog = new AlertDialog.Builder(this);
                    clickDialog.SetTitle("无法盘点");
                    clickDialog.SetMessage("检查盘点状态出错:" + msg);
                    clickDialog.SetNegativeButton("返回", (sender, args) =>
                    {
                        Intent intent = new Intent();
                        intent.SetClass(this.ApplicationContext, typeof(MainActivity));
                        this.StartActivity(intent);
                    });
                    clickDialog.SetCancelable(false);
                    BaseActivity.UIBuilderShow(this, clickDialog);
                    return;
                }
                this.menu.HideMessage();
                List<string> items = new List<string>();
                // The refresh entry is added only when lb_force is false; picking it calls
                // check(true) again.
                if (!lb_force)
                {
                    items.Add("刷新盘点信息");
                }
                foreach (DataRow dr1 in ldt_rc.Rows)
                {
                    // Each entry is the store name, a space and the begin date, for example "A
                    // 时间:2020/01/05"; the handler below recovers the name from the text before the
                    // first space.
                    items.Add(dr1["sto_name"]?.ToString().Trim() + " 时间:" + GyConvert.of_ToDatetime(dr1["begindate"]?.ToString()).ToString("yyyy/MM/dd"));
                }
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                string[] players = items.ToArray();
                builder.SetTitle("请选择盘点的仓库").SetItems(players, delegate (object s, DialogClickEventArgs e)
                {
                    if (players[e.Which] == "刷新盘点信息")
                    {
                        this.check(true);
                        return;
                    }
                    string text = players[e.Which].Split(' ', StringSplitOptions.None)[0];
                    // Single quotes are doubled because DataTable.Select parses the text as a
                    // filter expression with quoted literals.
                    DataRow[] ldrs = ldt_rc.Select("sto_name='" + text.Replace("'", "''") + "'");
                    DataRow dr = ldrs[0];
                    string stockcode = dr["stockcode"]?.ToString();
                    // Choosing a store sets the period used by every later query, save and upload.
                    this.as_period = dr["period"]?.ToString();
                    this.menu.Title += this.as_period;
                    // Totals cover only rows not yet uploaded (isup 'N') for this period; with no
                    // rows the sum is empty, TryParse leaves zero, and the labels show "0".
                    string strnum = SqliteHelper.ExecuteScalar("select sum(num) from checkgoods where isup='N' and no=@no", new string[]
                    {
                            "@no=" + this.as_period
                    });
                    string strpiece = SqliteHelper.ExecuteScalar("select sum(piece) from checkgoods where isup='N' and no=@no", new string[]
                    {
                            "@no=" + this.as_period
                    });
                    decimal li_num;
                    decimal.TryParse(strnum, out li_num);
                    decimal li_piece;
                    decimal.TryParse(strpiece, out li_piece);
                    this.txt_num.Text = li_num.ToString("0.#");
                    this.txt_piece.Text = li_piece.ToString("0.#");
                    // The spinner holds only the chosen store's name, so it just shows the
                    // selection.
                    this.sp_store.Adapter = new SpinnerAdapter(this, new string[]
                    {
                            text
                    });
                    this.as_stockcode = stockcode;
                    // The needlocation value is trimmed and upper-cased, so " y " also counts as
                    // "Y"; an empty or missing value means no location is required.
                    string NeedLocation = SqliteHelper.ExecuteScalar("select needlocation from store where sto_code=@code", new string[] { "@code=" + stockcode });
                    if (!string.IsNullOrEmpty(NeedLocation))
                    {
                        NeedLocation = NeedLocation.Trim().ToUpper();
                    }
                    if (NeedLocation == "Y")
                    {
                        this.IsMustLocation = true;
                        // Focus goes to the location field after a 200 ms delay rather than at
                        // once.
                        this.outone_edit_location.PostDelayed(delegate
                        {
                            this.outone_edit_location.RequestFocus();
                        }, 200L);
                        this.UIVisibility(this.outone_lay_location, ViewStates.Visible);
                    }
                    else
                    {
                        this.IsMustLocation = false;
                        this.UIVisibility(this.outone_lay_location, ViewStates.Gone);
                    }
                    this.outone_txt_location.Text = "";
                }).SetCancelable(false);
                BaseActivity.UIBuilderShow(this, builder);
            }).Start();
        }

        /// <summary>
        /// Goods code of the last saved row; Btn_save_Click compares it with as_code to decide when
        /// to clear the location.
        /// </summary>
        private string lastGooCode = "";
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_save_Click(object sender, EventArgs e)
        {
            // Note that strNum is the piece field and strOneNum is the count field.
            string strNum = this.ext_piece.Text;
            string strOneNum = this.ext_num.Text;
            decimal pieceNum=0;
            int oneNum=0;
            if (this.IsMustLocation)
            {
                if (this.outone_txt_location.Text == "")
                {
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码", "提示：");
                    this.outone_txt_location.RequestFocus();
                    return;
                }
            }
            // At least one of piece count and single count must be filled; an empty field keeps
            // its value at zero.
            if (strNum == "" && strOneNum == "")
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "件数与支数至少填一项", "提示：");
                return;
            }
            if (!string.IsNullOrEmpty(strNum))
            {
                // Pieces parse as decimal so fractions are accepted, while the single count must
                // be a whole number.
                if (!decimal.TryParse(strNum, out pieceNum))
                {
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "件数不正确", "提示：");
                    return;
                }
            }
            if (!string.IsNullOrEmpty(strOneNum))
            {
                if (!int.TryParse(strOneNum, out oneNum))
                {
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "支数不正确", "提示：");
                    return;
                }
            }
            // ScanOne pre-fills the count field with li_specnum, so when pieces are entered and
            // that default is left alone it is dropped. With li_specnum 12: pieces 2 and count 12
            // give 0 + 24 = 24; pieces 2 and count 5 give 5 + 24 = 29; count 12 alone gives 12.
            if (pieceNum != 0 && strOneNum == this.li_specnum.ToString()) oneNum = 0; //输入了件数,扫描带出的一件支数不再另加
            //支数终极算法
            oneNum += (int)(pieceNum * this.li_specnum);
            if (this.ccb_bulk.Checked)
            {
                this.as_seq = "-1";
            }
            // A row with the same id, seq and period blocks the save, so each code counts once per
            // period.
            int li_count = SqliteHelper.ExecuteScalarNum("select count(*) from checkgoods where id=@id and seq=@seq and no=@period", new string[]
            {
                "@id=" + this.as_id,
                "@seq=" + this.as_seq,
                "@period="+this.as_period
            });
            if (li_count > 0)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "此二维码已经盘点,不能重复扫描", "提示：");
                return;
            }
            // The row is stored with isup 'N', so it is included in the pending totals and picked
            // up by the next upload.
            Sqlite_create_sql sql = new Sqlite_create_sql("checkgoods");
            sql.of_AddCol("id", this.as_id);
            sql.of_AddCol("code", this.as_code);
            sql.of_AddCol("num", oneNum);
            sql.of_AddCol("piece", pieceNum);
            sql.of_AddCol("no", this.as_period);
            sql.of_AddCol("seq", this.as_seq);
            sql.of_AddCol("location", this.outone_txt_location.Text);
            sql.of_AddCol("batchseq", this.as_batchseq);
            sql.of_AddCol("validdate", this.as_validdate);
            sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sql.of_AddCol("isup", "N");
            sql.of_execute();
            // When this row's code differs from the last saved one, the location label is cleared
            // after the insert (this row keeps it), so in a location-required store the next save
            // needs a new location scan.
            if (this.lastGooCode != "" && this.lastGooCode != this.as_code)
            {
                this.outone_txt_location.Text = "";
            }
            this.lastGooCode = this.as_code;
            // The running totals are read back from the labels, which hold numbers written by
            // check, earlier saves or a successful upload.
            this.txt_num.Text = (decimal.Parse(this.txt_num.Text) + oneNum).ToString("0.#");
            this.txt_piece.Text = (decimal.Parse(this.txt_piece.Text) + pieceNum).ToString("0.#");
            MP3Sound(true);
            this.ext_piece.Text = "";
            this.ext_num.Text = "";
            this.ccb_bulk.Checked = false;
            // Disabling the controls again means each save needs a new successful ScanOne.
            this.btn_save.Enabled = false;
            this.ext_piece.Enabled = false;
            this.ext_num.Enabled = false;
        }
        private void ScanOne(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                this.txt_sarch.Text = scantext;
            }
            // Both quantity fields are cleared first, so a failed scan does not leave values from
            // the previous code.
            this.ext_piece.Text = "";
            this.ext_num.Text = "";
            if (this.txt_sarch.Text.Trim() == "")
            {
                this.UIVisibility(this.iv_pwdClear, ViewStates.Invisible);
                Tools.HideKeyboard(this);
                return;
            }
            string str = this.txt_sarch.Text.Trim();
            this.txt_sarch.Text = "";
            Hashtable ht;
            // ReadGoods fills ht with the parsed fields; a non-empty ErrStr is treated as failure
            // and its text is shown.
            ReadQRCode.ReadGoods(str, out ht);
            if (ReadQRCode.ErrStr != "")
            {
                base.RunOnUiThread(delegate
                {
                    this.UIVisibility(this.iv_pwdClear, ViewStates.Invisible);
                });
                Tools.HideKeyboard(this);
                this.txt_sarch.RequestFocus();
                MP3Sound(false);
                BaseActivity.ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                return;
            }
            this.as_id = ht["id"]?.ToString();
            this.as_code = ht["code"]?.ToString();
            string num = ht["num"]?.ToString();
            this.as_seq = ht["seq"]?.ToString();
            this.as_batchseq = ht["batchseq"]?.ToString();
            this.as_validdate = ht["validdate"]?.ToString();
            string specnum = ht["specnum"]?.ToString();
            // Code, num, seq and specnum must all be present, and num, seq and specnum must parse.
            // Otherwise control falls through to the bad-format alert at the end.
            if (!string.IsNullOrEmpty(this.as_code) && !string.IsNullOrEmpty(num) && !string.IsNullOrEmpty(this.as_seq)
                && !string.IsNullOrEmpty(specnum))
            {
                decimal li_num;
                int li_seq;
                if (decimal.TryParse(num, out li_num) && int.TryParse(this.as_seq, out li_seq) && int.TryParse(specnum, out this.li_specnum)
                    )
                {
                    // The bulk box turns seq into "-1" before the duplicate check, so the check
                    // and the later save use the same key.
                    if (this.ccb_bulk.Checked)
                    {
                        this.as_seq = "-1";
                    }
                    string sql = "select goo_code,goo_no,goo_name,goo_unit,spec,content from goodsno where goo_code=@goo_code";
                    DataTable ldt_goods = new DataTable();
                    ldt_goods = SqliteHelper.ExecuteDataTable(sql, new string[] { "@goo_code=" + this.as_code });
                    // The goods code must match exactly one row in the local goodsno table; zero
                    // or several matches give the not-found alert.
                    if (ldt_goods != null && ldt_goods.Rows.Count == 1)
                    {
                        // This check matches on id and seq, and Btn_save_Click checks again
                        // against the period before inserting.
                        int li_count = SqliteHelper.ExecuteScalarNum("select count(*) from checkgoods where id=@id and seq=@seq", new string[]
                        {
                            "@id=" + this.as_id,
                            "@seq=" + this.as_seq
                        });
                        if (li_count > 0)
                        {
                            MP3Sound(false);
                            BaseActivity.ShowAlter(this, "此二维码已经盘点,不能重复扫描", "提示：");
                            this.txt_sarch.RequestFocus();
                            return;
                        }
                        // Shows the spec as "1*" plus the per-piece count, then the goods name.
                        this.txt_msg.Text = "规格:1*" + this.li_specnum.ToString() + " " + ldt_goods.Rows[0]["goo_name"]?.ToString();
                        this.btn_save.Enabled = true;
                        this.ext_piece.Enabled = true;
                        this.ext_num.Enabled = true;
                        // The count field starts at one piece's count, which Btn_save_Click uses
                        // when the user only confirms.
                        this.ext_num.Text = specnum;
                        base.RunOnUiThread(delegate
                        {
                            this.UIVisibility(this.iv_pwdClear, ViewStates.Invisible);
                        });
                        MP3Sound(true);
                        return;
                    }
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "未找到该二维码对应的产品资料,code:" + this.as_code, "提示：");
                    this.txt_sarch.RequestFocus();
                    base.RunOnUiThread(delegate
                    {
                        this.UIVisibility(this.iv_pwdClear, ViewStates.Invisible);
                    });
                    return;
                }
            }
            base.RunOnUiThread(delegate
            {
                this.UIVisibility(this.iv_pwdClear, ViewStates.Invisible);
            });
            Tools.HideKeyboard(this);
            this.txt_sarch.RequestFocus();

            MP3Sound(false);
            BaseActivity.ShowAlter(this, "扫描的二维码格式不正确,请重新扫描", "提示：");
            this.txt_sarch.RequestFocus();
        }
        private void Btn_submit_Click(object sender, EventArgs e)
        {
            // The pending count uses the same isup 'N' and period filter as the totals; with none,
            // nothing is started.
            int li_count = SqliteHelper.ExecuteScalarNum("select count(*) from checkgoods where isup='N' and no=@no", new string[]
            {
                "@no=" + this.as_period
            });
            if (li_count <= 0)
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, "没有需要上传的数据", "提示：");
                Tools.HideKeyboard(this);
                return;
            }
            new Thread(delegate ()
            {
                // IsLogin is checked on the worker thread before uploading; when it fails the
                // thread just returns.
                if (!base.IsLogin(this.menu))
                {
                    return;
                }
                this.menu.ShowMessage("正在上传,请稍后...");
                // The totals are reset to zero only on success; ErpSend.Msg is shown either way.
                if (ErpSend.SendCheckGoods(this.as_period, this.as_stockcode))
                {
                    base.RunOnUiThread(delegate
                    {
                        this.txt_num.Text = "0";
                        this.txt_piece.Text = "0";
                    });
                }
                BaseActivity.ShowAlter(this, ErpSend.Msg, "上传结果:");
                this.menu.HideMessage();
            }).Start();
        }

        /// <summary>
        /// Back from OnKeyDown opens MainActivity and finishes, then still passes the key to the
        /// base class.
        /// </summary>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {

            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }
        public override bool DispatchKeyEvent(KeyEvent e)
        {

            // The Back press is caught on its down action and consumed by returning true, so the
            // base dispatch does not see that event.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
