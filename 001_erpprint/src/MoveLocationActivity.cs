/*
 * Records stock moved between storage locations. Scanned goods QR codes are checked and saved in
 * the local SQLite table movelocation with isup='N', then uploaded in one batch. OnCreate builds
 * the title-bar menu and fills the inbound and outbound store spinners from the store table,
 * restoring each one's last choice from MysysSet. It also wires the scan, key and click handlers.
 * The inbound store's needlocation flag sets IsMustLocation, which makes a location scan required
 * before goods. ScanLocation and ScanOne refuse input that would mix stores or locations with rows
 * already stored. ScanOne does its lookups and insert on a background thread, GetData reloads the
 * grouped list after every change, and Btn_submit_Click uploads through ErpSend and clears the
 * table on success.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Collections;
using Android.Widget;
using System.Data;
using System.Threading;
using Android.Views;
using Android.Content.PM;
using ZXing.Mobile;
using ZXing;
using Android.Graphics;
using Android.Text;
using baseclass;
using System.Data.SqlClient;

namespace erp.print
{
    [Activity(Label = "库位调拨")]
    public class MoveLocationActivity : BaseActivity
    {
        private ListView list_main;
        /// <summary>
        /// Grouped rows last loaded by GetData; the long-click handler looks up rows here by list
        /// position, so it must match what the adapter shows.
        /// </summary>
        private System.Data.DataTable adt_main;
        private TitleBar menu;
        private EditText txt_sarch;
        private ImageView iv_pwdClear;
        private TextView txt_msg;
        private Spinner sp_store;
        private Spinner sp_store_out;
        private ImageView btn_scan;

        /// <summary>
        /// Location row: shown only when the inbound store needs a location. outone_edit_location
        /// takes raw input, and outone_txt_location holds the accepted location code that ScanOne
        /// writes into each row.
        /// </summary>
        private LinearLayout outone_lay_location;
        private TextView outone_txt_location;
        private EditText outone_edit_location;
        private ImageView outone_btn_scan_location;

        /// <summary>
        /// Set only in Sp_store_ItemSelected from the store's needlocation flag; ScanOne refuses
        /// goods while it is true and no location is accepted.
        /// </summary>
        private Boolean IsMustLocation;//是否管理库位

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Window features must be requested before SetContentView, or Android throws.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.MoveLocation);
            if (savedInstanceState != null)
            {
                string name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }
            // Menu entries map by order to Menu1_Click, Menu2_Click and Menu3_Click: return home,
            // delete unsent records, delete sent records.
            menu = new TitleBar(this, "库位调拨", new string[] { "返回首页", "删除未上传记录", "删除已上传记录" });
            menu.Menu1_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Menu2_Click += delegate
            {
                AlertDialog.Builder ad = new AlertDialog.Builder(this);
                ad.SetTitle("提示：");
                ad.SetMessage("确认删除未上传的记录吗?");
                // The confirm action is on the negative button and cancel on the neutral one.
                // Counting first means an empty set gets a message instead of a silent delete, and
                // a negative ExecuteNonQuery result is treated as failure.
                ad.SetNegativeButton("确定", delegate (object a, DialogClickEventArgs b)
                {
                    int cou = baseclass.SqliteHelper.ExecuteScalarNum("select count(*) from movelocation where isup='N'");
                    if (cou <= 0)
                    {
                        ShowAlter(this, "没有未上传单据", "提示：");
                        return;
                    }
                    int sum = baseclass.SqliteHelper.ExecuteNonQuery("delete from movelocation where isup='N'");
                    if (sum < 0)
                    {
                        ShowAlter(this, "删除失败", "提示：");
                        return;
                    }
                    GetData();
                    ShowAlter(this, "删除成功", "提示：");
                });
                ad.SetNeutralButton("取消", delegate
                {
                    return;
                });
                ad.SetCancelable(false);
                UIBuilderShow(this, ad);
            };
            menu.Menu3_Click += delegate
            {
                AlertDialog.Builder ad = new AlertDialog.Builder(this);
                ad.SetTitle("提示：");
                ad.SetMessage("确认删除未已传的记录吗?");
                ad.SetNegativeButton("确定", delegate (object a, DialogClickEventArgs b)
                {
                    // Sent rows are any rows whose isup is not 'N'. A row with NULL isup matches
                    // neither this filter nor isup='N', so neither delete removes it.
                    int cou = baseclass.SqliteHelper.ExecuteScalarNum("select count(*) from movelocation where isup<>'N'");
                    if (cou <= 0)
                    {
                        ShowAlter(this, "没有未已传单据", "提示：");
                        return;
                    }
                    int sum = baseclass.SqliteHelper.ExecuteNonQuery("delete from movelocation where isup<>'N'");
                    if (sum < 0)
                    {
                        ShowAlter(this, "删除失败", "提示：");
                        return;
                    }
                    GetData();
                    ShowAlter(this, "删除成功", "提示：");
                });
                ad.SetNeutralButton("取消", delegate
                {
                    return;
                });
                ad.SetCancelable(false);
                UIBuilderShow(this, ad);
            };
            // The title-bar back arrow does the same as the first menu entry.
            menu.Back_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            list_main = FindViewById<ListView>(Resource.Id.List_main);
            txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            Button btn_back = FindViewById<Button>(Resource.Id.btn_back);
            Button btn_submit = FindViewById<Button>(Resource.Id.btn_submit);
            this.sp_store = FindViewById<Spinner>(Resource.Id.sp_store);
            this.sp_store_out = FindViewById<Spinner>(Resource.Id.sp_store_out);
            this.txt_msg = FindViewById<TextView>(Resource.Id.txt_msg);
            #region 调入仓库处理
            // Restores the last inbound store. cnt is the row index plus one because spinner
            // position 0 is the "请选择" placeholder: a saved name matching the third row (index 2)
            // selects position 3. Stores whose name contains "待检" are left out.
            string ls_defstore = MysysSet.of_GetMySysSet("movelocation", "defaultstor");
            int cnt = -1;
            DataTable dtsto = baseclass.SqliteHelper.ExecuteDataTable("select sto_name from store where sto_name not like '%待检%'");
            List<string> storelist = new List<string>();
            storelist.Add("请选择");
            foreach (DataRow dr in dtsto.Rows)
            {
                storelist.Add(dr["sto_name"].ToString().Trim());
                if (dr["sto_name"].ToString().Trim() == ls_defstore)
                {
                    cnt = dtsto.Rows.IndexOf(dr) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, storelist.ToArray());
            // The handler is attached before SetSelection, so the restored store also runs
            // Sp_store_ItemSelected, which sets IsMustLocation and the location row's visibility.
            this.sp_store.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(Sp_store_ItemSelected);
            if (cnt != -1)
            {
                this.sp_store.SetSelection(cnt);
            }
            #endregion

            #region 调出仓库处理
            // The outbound spinner has its own settings key, "movelocation_out", so the two
            // defaults are stored independently even though both lists come from the same query.
            string ls_defstore2 = MysysSet.of_GetMySysSet("movelocation_out", "defaultstor");
            int cnt2 = -1;
            DataTable dtsto2 = baseclass.SqliteHelper.ExecuteDataTable("select sto_name from store where sto_name not like '%待检%'");
            List<string> storelist2 = new List<string>();
            storelist2.Add("请选择");
            foreach (DataRow dr in dtsto2.Rows)
            {
                storelist2.Add(dr["sto_name"].ToString().Trim());
                if (dr["sto_name"].ToString().Trim() == ls_defstore2)
                {
                    cnt2 = dtsto2.Rows.IndexOf(dr) + 1;
                }
            }
            sp_store_out.Adapter = new SpinnerAdapter(this, storelist2.ToArray());
            this.sp_store_out.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(Sp_store_out_ItemSelected);
            if (cnt2 != -1)
            {
                this.sp_store_out.SetSelection(cnt2);
            }
            #endregion

            outone_lay_location = FindViewById<LinearLayout>(Resource.Id.lay_location);
            outone_txt_location = FindViewById<TextView>(Resource.Id.txt_location);
            outone_edit_location = FindViewById<EditText>(Resource.Id.edit_locationno);
            outone_btn_scan_location = FindViewById<ImageView>(Resource.Id.btn_scan_location);

            // AfterCount > 1 means more than one character arrived in a single change, as when a
            // whole code is inserted at once. That runs ScanLocation without Enter, while typing
            // one character at a time does not.
            this.outone_edit_location.TextChanged += new EventHandler<TextChangedEventArgs>((o, e) =>
            {
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation();
                }
            });
            this.outone_edit_location.KeyPress += delegate (object sender, View.KeyEventArgs e)
            {
                // Handled is true only for Enter, so other keys still reach the field as normal
                // typing.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)//当按得键为回车键时，等于 == Keycode.Enter
                {
                    ScanLocation();
                }
            };
            this.outone_btn_scan_location.Click += (async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }
                else if (!string.IsNullOrEmpty(result.Text))
                {
                    // The camera result is passed in, and ScanLocation writes it into the edit box
                    // before running the same checks as typed input.
                    ScanLocation(result.Text);
                }
            });
            this.list_main.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(List_main_ItemClick);
            this.list_main.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(List_main_ItemSelected);
            this.list_main.ItemLongClick += new EventHandler<AdapterView.ItemLongClickEventArgs>(List_main_ItemLongClick);
            btn_submit.Click += new EventHandler(this.Btn_submit_Click);
            this.iv_pwdClear.Click += delegate
            {
                UIVisibility(this.iv_pwdClear, ViewStates.Gone);
                this.txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            // The clear icon appears once the search box has text; the clear button, the back
            // button and ScanOne hide it again.
            this.txt_sarch.TextChanged += new EventHandler<TextChangedEventArgs>((o, e) =>
            {
                if (txt_sarch.Text != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(this.iv_pwdClear, ViewStates.Visible);
                    });
                }
            });
            btn_back.Click += delegate
            {
                this.txt_sarch.Text = "";
                Tools.HideKeyboard(this);
                this.UIVisibility(this.iv_pwdClear, ViewStates.Gone);
            };
            this.txt_sarch.KeyPress += delegate (object sender, View.KeyEventArgs e)
            {
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanOne();
                }
                else
                {
                    // Non-Enter keys are explicitly left unhandled so typing still reaches the
                    // search box.
                    e.Handled = false;
                }
            };
            this.btn_scan = FindViewById<ImageView>(Resource.Id.btn_scan);
            // The scanner is initialized with the Application before any Scan call; both scan
            // buttons rely on this, and their clicks can only happen after OnCreate finishes.
            MobileBarcodeScanner.Initialize(Application);
            this.btn_scan.Click += (async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }
                else if (!string.IsNullOrEmpty(result.Text))
                {
                    ScanOne(result.Text);
                }
            });
            // First list load, showing rows left in movelocation from earlier sessions.
            GetData();
        }

        #region 库位条码扫描事件
        /// <summary>
        /// Accepts a location code from scantext or the edit box. The input and the current
        /// location are both cleared before validation, so a rejected scan leaves no location
        /// accepted. ReadQRCode.ReadLocation decides whether the code is valid and supplies ErrStr.
        /// </summary>
        private void ScanLocation(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                outone_edit_location.Text = scantext;
            }
            if (outone_edit_location.Text.Trim() == "")
            {//如果扫描为空，则中断执行。
                return;
            }
            string ls_sarch = outone_edit_location.Text.Trim();
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";
            Tools.HideKeyboard(this);
            if (!ReadQRCode.ReadLocation(ls_sarch))
            {
                MP3Sound(false);
                ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                return;
            }
            // Rejects the scan when movelocation has any row for a different location, so every
            // stored row keeps one location. Rows for the same code are not counted, so rescanning
            // the current location is accepted.
            int cnt = baseclass.SqliteHelper.ExecuteScalarNum("select count(*) from movelocation where location<>@location", "@location=" + ls_sarch);
            if (cnt > 0)
            {
                MP3Sound(false);
                ShowAlter(this, "有其他库位的数据未上传，无法选择当前库位", "提示：");
                return;
            }
            // On success the location is shown and focus moves to the goods field, ready for the
            // next scan.
            MP3Sound(true);
            outone_txt_location.Text = ls_sarch;
            this.txt_sarch.RequestFocus();
        }
        #endregion

        #region 调入仓库选择事件
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Reset first, so the placeholder or a store without the flag leaves the location
            // requirement off.
            IsMustLocation = false;
            string ls_sp_store = sp_store.SelectedItem?.ToString();
            if (ls_sp_store == "请选择")
            {
                UIVisibility(this.outone_lay_location, ViewStates.Gone);
                return;
            }
            // Two lookups map the store name to its code and then to needlocation. The flag is
            // trimmed and upper-cased, so "y " counts as "Y", and an empty result means no
            // location is needed.
            string ls_store = baseclass.SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + ls_sp_store);
            string ISLoc = baseclass.SqliteHelper.ExecuteScalar(@"select needlocation from store where sto_code=@code", "@code=" + ls_store);
            if (!string.IsNullOrEmpty(ISLoc)) ISLoc = ISLoc.Trim().ToUpper();
            if (ISLoc == "Y")
            {//需要扫描库位
                IsMustLocation = true;
                outone_edit_location.PostDelayed(() =>
                {
                    outone_edit_location.RequestFocus();
                }, 200);
                this.UIVisibility(this.outone_lay_location, ViewStates.Visible);
            }
            else
                this.UIVisibility(this.outone_lay_location, ViewStates.Gone);
            // Changing the store drops the accepted location, so it has to be scanned again for
            // the new store.
            outone_txt_location.Text = "";
            // Saves the name as the inbound default that OnCreate restores next time; the
            // placeholder returns earlier and is never saved.
            MysysSet.of_SetMySysSet("movelocation", "defaultstor", ls_sp_store, "");
            this.txt_sarch.RequestFocus();
        }
        #endregion

        #region 调出仓库选择
        /// <summary>
        /// Only remembers the chosen outbound store name; Btn_submit_Click looks up its code again
        /// when it uploads.
        /// </summary>
        private void Sp_store_out_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string ls_sp_store = sp_store_out.SelectedItem?.ToString();
            if (ls_sp_store == "请选择")
            {
                return;
            }
            string ls_store = baseclass.SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + ls_sp_store);
            MysysSet.of_SetMySysSet("movelocation_out", "defaultstor", ls_sp_store, "");
            this.txt_sarch.RequestFocus();
        }
        #endregion

        #region 条码扫描事件
        /// <summary>
        /// Checks that need the spinner and location are done on the UI thread; parsing, lookups
        /// and the insert run on a new thread.
        /// </summary>
        void ScanOne(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                this.txt_sarch.Text = scantext;
            }
            if (this.txt_sarch.Text.Trim() != "")
            {//如果扫描不为空，则执行解析扫描信息
                string ls_sarch = this.txt_sarch.Text.Trim();
                // The field is cleared before processing, so the next scan starts empty whatever
                // the outcome.
                this.txt_sarch.Text = "";
                string ls_storename = sp_store.SelectedItem?.ToString();
                if (ls_storename == "请选择")
                {
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "请选择调入仓库", "提示：");
                    this.txt_sarch.RequestFocus();
                    return;
                }
                if (IsMustLocation && outone_txt_location.Text == "")
                {
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码", "提示：");
                    outone_txt_location.RequestFocus();
                    return;
                }
                // Inside the thread, focus and visibility changes go through RunOnUiThread, and
                // each failure branch returns after one alert and an error sound.
                new Thread(new ThreadStart(delegate
                {
                    System.Collections.Hashtable hash = new System.Collections.Hashtable();
                    // ReadGoods fills hash with the code's fields; a non-empty ErrStr means the
                    // code was rejected.
                    ReadQRCode.ReadGoods(ls_sarch, out hash);
                    if (ReadQRCode.ErrStr != "")
                    {
                        RunOnUiThread(() =>
                        {
                            UIVisibility(this.iv_pwdClear, ViewStates.Gone);
                        });
                        Tools.HideKeyboard(this);
                        RunOnUiThread(() =>
                        {
                            this.txt_sarch.RequestFocus();
                        });
                        MP3Sound(false);
                        BaseActivity.ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                        return;
                    }

                    string store = baseclass.SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + ls_storename);
                    // Same single-value rule as ScanLocation, but for stores: any stored row with
                    // a different store code blocks the scan.
                    int cnt = baseclass.SqliteHelper.ExecuteScalarNum("select count(*) from movelocation where store<>@store", "@store=" + store);
                    if (cnt > 0)
                    {
                        MP3Sound(false);
                        RunOnUiThread(() =>
                        {
                            this.txt_sarch.RequestFocus();
                        });
                        BaseActivity.ShowAlter(this, "有其他仓库的数据未上传，无法选择当前仓库", "提示：");
                        return;
                    }
                    var id = hash["id"]?.ToString();
                    var code = hash["code"]?.ToString();
                    var num = hash["num"]?.ToString();
                    var seq = hash["seq"]?.ToString();
                    var specnum = hash["specnum"]?.ToString();
                    string batchseq = hash["batchseq"]?.ToString();
                    string validdate = hash["validdate"]?.ToString();
                    // id, code, num and seq must all be present; otherwise control falls through
                    // to the format error at the end.
                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(code) || string.IsNullOrEmpty(num) || string.IsNullOrEmpty(seq))
                    { }
                    else
                    {
                        decimal d;
                        decimal piece = 1;
                        // The row is saved only if num parses as a decimal and both seq and
                        // specnum parse as int. Any parse failure ends in the format error. piece
                        // is num divided by specnum, so num 24 with specnum 12 gives 2 pieces.
                        if (decimal.TryParse(num, out d))
                        {
                            int s;
                            int spe;
                            if (int.TryParse(seq, out s) && int.TryParse(specnum, out spe))
                            {
                                piece = d / spe;
                                string sel = "select goo_code,goo_no,goo_name,goo_unit,spec,content from goodsno where goo_code=@goo_code";
                                DataTable gdt = new System.Data.DataTable();
                                gdt = baseclass.SqliteHelper.ExecuteDataTable(sel, "@goo_code=" + code);
                                // The goods code must match exactly one goodsno row. txt_msg then
                                // shows the spec as "1*specnum" and the goods name; zero or
                                // several matches are rejected.
                                if (gdt != null && gdt.Rows.Count == 1)
                                {
                                    this.UIText(txt_msg, "规格:1*" + spe + " " + gdt.Rows[0]["goo_name"]?.ToString());
                                }
                                else
                                {
                                    MP3Sound(false);
                                    ShowAlter(this, "未找到该二维码对应的产品资料,code:" + code, "提示：");
                                    RunOnUiThread(() =>
                                    {
                                        txt_sarch.RequestFocus();
                                    });
                                    return;
                                }

                                // A pair of id and seq already in the table means this label was
                                // scanned, so each label is stored at most once.
                                cnt = baseclass.SqliteHelper.ExecuteScalarNum("select count(*) from movelocation where id=@id and seq=@seq",
                           "@id=" + id, "@seq=" + seq);
                                if (cnt > 0)
                                {
                                    MP3Sound(false);
                                    ShowAlter(this, "此二维码已经扫描,不能重复扫描", "提示：");
                                    RunOnUiThread(() =>
                                    {
                                        txt_sarch.RequestFocus();
                                    });
                                    return;
                                }

                                // Builds the insert: isup 'N' marks the row as unsent, and
                                // location is empty when the store does not need one.
                                Sqlite_create_sql sqlSave = new Sqlite_create_sql("movelocation");
                                sqlSave.of_AddCol("id", id);
                                sqlSave.of_AddCol("code", code);
                                sqlSave.of_AddCol("num", d);
                                sqlSave.of_AddCol("piece", piece);
                                sqlSave.of_AddCol("seq", s);
                                sqlSave.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                sqlSave.of_AddCol("isup", "N");
                                sqlSave.of_AddCol("store", store);
                                sqlSave.of_AddCol("location", outone_txt_location.Text);
                                sqlSave.of_AddCol("batchseq", batchseq);
                                sqlSave.of_AddCol("validdate", validdate);
                                sqlSave.of_AddCol("memo", "库位调拨");
                                sqlSave.of_execute();
                                // Called from the worker thread; GetData sets the adapter through
                                // RunOnUiThread.
                                GetData();
                                MP3Sound(true);
                                RunOnUiThread(() =>
                                {
                                    UIVisibility(this.iv_pwdClear, ViewStates.Gone);
                                });
                                Tools.HideKeyboard(this);
                                RunOnUiThread(() =>
                                {
                                    this.txt_sarch.RequestFocus();
                                });
                                return;
                            }
                        }
                    }
                    // Reached only when a required field is missing or num, seq or specnum does
                    // not parse.
                    RunOnUiThread(() =>
                    {
                        UIVisibility(this.iv_pwdClear, ViewStates.Gone);
                    });
                    Tools.HideKeyboard(this);
                    RunOnUiThread(() =>
                    {
                        this.txt_sarch.RequestFocus();
                    });
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码格式不正确,请重新扫描", "提示：");
                }
                )).Start();
            }
            else
            {
                // Empty input only hides the clear icon and the keyboard.
                RunOnUiThread(() =>
                {
                    UIVisibility(this.iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
            }
        }
        #endregion

        /// <summary>
        /// The upload passes only the outbound store code; inbound store and location are already
        /// stored in each row.
        /// </summary>
        private void Btn_submit_Click(object sender, System.EventArgs e)
        {//确认
            string store = sp_store_out.SelectedItem?.ToString();
            if (store == "请选择")
            {
                MP3Sound(false);
                ShowAlter(this, "请选择调出仓库", "提示：");
                this.txt_sarch.RequestFocus();
                return;
            }
            string ls_store = baseclass.SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + store);
            // Unsent rows are checked for before the thread starts, so an empty upload never opens
            // a connection.
            int cnt = baseclass.SqliteHelper.ExecuteScalarNum("select count(*) from movelocation where isup='N'");
            if (cnt <= 0)
            {
                MP3Sound(false);
                ShowAlter(this, "没有需要上传的数据", "提示：");
                Tools.HideKeyboard(this);
                return;
            }

            new Thread(new ThreadStart(delegate
            {


                // The login check runs on the worker thread, and a failed check ends without a
                // message from this method.
                if (!IsLogin(menu)) { return; }

                menu.ShowMessage("正在上传,请稍后...");
                // On success every row in movelocation is deleted, including ones already marked
                // sent. The list is then reloaded and the accepted location cleared, so the next
                // batch starts with a fresh location scan.
                if (ErpSend.SendMoveLocation(ls_store))
                {
                    baseclass.SqliteHelper.ExecuteNonQuery("delete from movelocation");
                    MP3Sound(true);
                    GetData();
                    RunOnUiThread(() =>
                    {
                        this.outone_txt_location.Text = "";
                        outone_txt_location.RequestFocus();
                    });
                }
                // ErpSend.Msg is shown whether or not the upload succeeded.
                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();
            })).Start();
        }

        /// <summary>
        /// Joins movelocation with goodsno on the goods code and sums num and piece per group.
        /// Scans sharing id, code, store, location, batch, expiry and upload state show as one
        /// line: two labels with the same id and seqs 1 and 2, holding 12 and 24, show as num 36.
        /// Rows whose code has no goodsno entry are left out by the inner join.
        /// </summary>
        private void GetData()
        {
            string sql = @"select id,code,sum(num)as num,sum(piece)as piece,store,
                        location,batchseq,validdate,goo_no,goo_name,isup
                        from movelocation,goodsno
                        where movelocation.code=goodsno.goo_code
                        group by id,code,store,location,batchseq,validdate,goo_no,goo_name,isup";
            adt_main = new System.Data.DataTable();
            adt_main = baseclass.SqliteHelper.ExecuteDataTable(sql);
            RunOnUiThread(() =>
            {
                // A new adapter is built on every reload rather than updating the old one.
                this.list_main.Adapter = new MoveLocationAdapter(this, adt_main);
            });
        }

        public void List_main_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {//listView list item click
            // Only child views currently attached to the list are reset to white before the tapped
            // row is highlighted.
            for (int i = 0; i < list_main.ChildCount; i++)
            {
                View v = list_main.GetChildAt(i);
                v.SetBackgroundColor(Color.Rgb(255, 255, 255)); //set white
            }
            e.View.SetBackgroundColor(Color.Rgb(196, 237, 255));//set the item's background

        }

        /// <summary>
        /// e.Position indexes adt_main, so the row matches the list line. The dialog offers one
        /// action, which opens GoodsPhotoActivity with the goods code and name in its extras.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            DataRow dr = adt_main.Rows[e.Position];
            string ls_goocode = dr["code"]?.ToString();
            string ls_gooname = dr["goo_name"]?.ToString();
            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new Android.App.AlertDialog.Builder(this);
            string[] players = { "查看图片" };
            alertDialog = builder.SetIcon(Resource.Drawable.help)
                                   .SetTitle("")
                                   .SetItems(players, delegate (object _o, DialogClickEventArgs _e)
                                   {
                                       string item = players[_e.Which];
                                       Intent ImageIntent = new Intent();
                                       Bundle mData_extras1 = new Bundle();
                                       mData_extras1.PutString("goocode", ls_goocode.Trim());
                                       mData_extras1.PutString("gooname", ls_gooname.Trim());

                                       ImageIntent.PutExtras(mData_extras1);
                                       ImageIntent.SetClass(this, typeof(GoodsPhotoActivity));
                                       StartActivity(ImageIntent);//打开新界面

                                   }).Create();
            alertDialog.Show();
            RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }
        private void List_main_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }

            return base.OnKeyDown(keyCode, e);
        }
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is consumed on key-down and returns true, so it always goes to MainActivity and
            // finishes this screen instead of using default back handling.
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
