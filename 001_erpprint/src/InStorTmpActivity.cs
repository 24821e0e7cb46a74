/*
 * Runs a scanning screen that records goods labels into a local SQLite table (instortmp) before
 * they are sent to the ERP, then uploads them, closes the intake and prints labels and receipts
 * over Bluetooth. The user picks a store, scans a location when that store needs one, and scans
 * goods QR codes. ScanOne checks each scan against local goods data and against a remote
 * inspection lookup, and only then inserts a pending row with isup='N'. With the remainder
 * checkbox ticked, a scan opens a dialog instead, and that path stores a seq-0 row and can print
 * its label. Most flows start their own thread and send UI changes back through RunOnUiThread, and
 * every change to the table ends with ShowNum, which recomputes totals and reloads the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using baseclass;
using Newtonsoft.Json;
using ZXing.Mobile;

namespace erp.print
{
    /// <summary>
    /// Activity for the pending-inspection intake screen. Its fields hold views found in OnCreate
    /// plus a little state shared between handlers: the selected store's location rule, the grouped
    /// rows behind the list, and Tags that pass data into the remainder dialog.
    /// </summary>
    [Activity(Label = "待检入库")]
    public class InStorTmpActivity : BaseActivity
    {
        /// <summary>
        /// List of grouped scan rows; its adapter is rebuilt from adt_main by GetData.
        /// </summary>
        private ListView list_main = null;
        /// <summary>
        /// Grouped rows currently shown in list_main; list positions index straight into its Rows,
        /// which the long-click handler depends on.
        /// </summary>
        private DataTable adt_main;
        private TitleBar menu;

        /// <summary>
        /// Scan input box; pressing Enter or using the camera scan fills it and calls ScanOne.
        /// </summary>
        private EditText txt_sarch;
        /// <summary>
        /// Set by Sp_store_ItemSelected when the chosen store's needlocation is Y; ScanOne then
        /// refuses scans until a location has been accepted.
        /// </summary>
        private bool IsMustLocation;

        private TextView txt_msg;
        /// <summary>
        /// When checked at scan time, the scan is read as a remainder and opens the quantity dialog
        /// instead of being inserted; ScanOne clears it after every scan.
        /// </summary>
        private CheckBox cb_end;
        private TextView txt_piece;

        private TextView txt_num;
        /// <summary>
        /// Store picker whose first item is a placeholder and whose other items are store names.
        /// </summary>
        private Spinner sp_store;

        private ImageView iv_pwdClear;
        private ImageView btn_scan;

        private LinearLayout outone_lay_location;
        /// <summary>
        /// Holds the last accepted location code; it is written into each inserted row and cleared
        /// after a successful upload.
        /// </summary>
        private TextView outone_txt_location;
        private EditText outone_edit_location;
        private ImageView outone_btn_scan_location;

        /// <summary>
        /// Full-screen overlay for the remainder quantity dialog; its empty Click handler absorbs
        /// taps so they don't reach the screen underneath.
        /// </summary>
        private RelativeLayout layer_main;
        private LinearLayout outmany_hint_layer;
        private TextView outmany_hint_text;
        /// <summary>
        /// Quantity box of the remainder dialog; its Tag carries the raw QR text of the scan being
        /// completed.
        /// </summary>
        private EditText outmany_hint_num;
        /// <summary>
        /// Product name label of the remainder dialog; its Tag carries the supplier code, which is
        /// stored as the row memo.
        /// </summary>
        private TextView outmany_hint_title;
        private Button outmany_hint_cancel;
        private Button outmany_hint_submit;



        /// <summary>
        /// Builds the screen: sets up the title bar menu actions, fills the store picker, wires the
        /// location, scan and dialog handlers, and finally shows the current pending totals.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.instor_tmp);

            // On a restored instance only a toast with the saved "name" value is shown; nothing
            // else is restored from the bundle.
            if (savedInstanceState != null)
            {
                string name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }

            // 获取标题栏句柄
            menu = new TitleBar(this, "待检入库扫描",
                "返回首页", "删除未入库记录", "删除已上传记录", "查看明细", "打印入库单");
            // Menu 1 and the title back button both open MainActivity and finish this screen.
            menu.Menu1_Click += (o, e) =>
            {
                this.StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
                Finish();
            };
            // Deletes every pending (isup='N') row after confirmation. The count query runs first,
            // so an empty table gives a message and no delete, and a negative result from
            // ExecuteNonQuery counts as failure.
            menu.Menu2_Click += (o, e) =>
            {
                AlertDialog.Builder build = new AlertDialog.Builder(this);
                build.SetTitle("提示：");
                build.SetMessage("确认删除未上传的记录吗?");
                build.SetNegativeButton("确定", delegate {
                    int li_num = SqliteHelper.ExecuteScalarNum(
                        $"select count(*) from instortmp where isup='N'");
                    if (li_num <= 0)
                    {
                        ShowAlter(this, "没有未上传单据");
                        return;
                    }

                    int li_ret = SqliteHelper.ExecuteNonQuery(
                        $"delete from instortmp where isup='N'");
                    if (li_ret < 0)
                    {
                        ShowAlter(this, "删除失败");
                        return;
                    }

                    ShowNum();
                    ShowAlter(this, "删除成功");
                });
                build.SetNeutralButton("取消", delegate { });
                build.SetCancelable(false);
                UIBuilderShow(this, build);
            };
            // Deletes rows already marked uploaded. In SQL, isup<>'N' excludes both 'N' and NULL,
            // so rows with no flag are neither counted nor deleted.
            menu.Menu3_Click += (o, e) =>
            {
                AlertDialog.Builder build = new AlertDialog.Builder(this);
                build.SetTitle("提示：");
                build.SetMessage("确认删除未已传的记录吗?");
                build.SetNegativeButton("确定", delegate {
                    int li_num = SqliteHelper.ExecuteScalarNum(
                        $"select count(*) from instortmp where isup<>'N'");
                    if (li_num <= 0)
                    {
                        ShowAlter(this, "没有未已传单据");
                        return;
                    }

                    int li_ret = SqliteHelper.ExecuteNonQuery($"delete from instortmp where isup<>'N'");
                    if (li_ret < 0)
                    {
                        ShowAlter(this, "删除失败");
                        return;
                    }

                    ShowNum();
                    ShowAlter(this, "删除成功");
                });
                build.SetNeutralButton("取消", delegate { });
                build.SetCancelable(false);
                UIBuilderShow(this, build);
            };
            // Opens the detail screen and names the source table and calling screen in the bundle,
            // so that screen can read instortmp itself.
            menu.Menu4_Click += (o, e) =>
            {
                Intent intentMy = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("title", "查看待检扫描明细");
                bundle.PutString("tablename", "instortmp");
                bundle.PutString("lastActivity", "InStorTmpActivity");
                intentMy.PutExtras(bundle);
                intentMy.SetClass(this, typeof(BillDetailActivity));
                StartActivity(intentMy);
            };
            // Prints a receipt for the latest intake. The id of the newest local row, ordered by
            // insdate, is sent to ERPGet.GetInputOne. Its result tables "inputone" (bill headers)
            // and "inputgoods" (lines) fill a picker, and the chosen entry goes to PrintInputOne.
            menu.Menu5_Click += (o, e) =>
            {
                string ls_detailid = SqliteHelper.ExecuteScalar(
                    $"select id from instortmp order by insdate desc limit 1");
                if (string.IsNullOrEmpty(ls_detailid))
                {
                    ShowAlter(this, "没有入库记录,无法打印入库单");
                    return;
                }
                // The ERP call runs on its own thread; the dialog is built from that thread's
                // results and shown through RunOnUiThread.
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
                {
                    if (!IsLogin(menu)) { return; }
                    menu.ShowMessage("正在获取入库单信息信息,请稍后...");
                    SafeDictionary<string, DataTable> bigdt = new SafeDictionary<string, DataTable>();
                    string ls_ret = ERPGet.GetInputOne(ls_detailid, out bigdt);
                    menu.HideMessage();
                    if (ls_ret != "OK")
                    {
                        ShowAlter(this, ls_ret, "提示：");
                        return;
                    }

                    DataTable ldt_inputone = bigdt["inputone"];
                    DataTable ldt_inputgoods = bigdt["inputgoods"];

                    AlertDialog alertDialog = null;
                    AlertDialog.Builder builder1 = null;
                    builder1 = new AlertDialog.Builder(this);

                    List<string> containers = new List<string>();
                    // Each bill header becomes a picker entry of the form bill number, comma,
                    // formatted time; PrintInputOne reads the bill number back out of this text,
                    // so both places must use the same format.
                    foreach (DataRow row in ldt_inputone.Rows)
                    {
                        string inp_no = gydatatable.of_GetData(row, "inp_no");
                        DateTime inp_date = GyConvert.of_ToDatetime(
                            gydatatable.of_GetData(row, "inp_date"));
                        containers.Add($"单号:{inp_no},{inp_date.ToString("yyyy/MM/dd HH:mm:ss")}");
                    }
                    string[] players = containers.ToArray();
                    RunOnUiThread(() =>
                    {
                        alertDialog = builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert)
                        .SetTitle("选择需要打印的单:")
                        .SetItems(players, (_o, _e) =>
                        {
                            // The chosen entry's text is passed on, not a row index, so the bill
                            // is matched by its number.
                            PrintInputOne(ldt_inputone, ldt_inputgoods, players[_e.Which]);
                        }).Create();
                        alertDialog.Show();
                    });
                }
            )).Start();
            };
            menu.Back_Click += (o, e) =>
            {
                this.StartActivity(new Android.Content.Intent(this,
                 typeof(MainActivity)));
                Finish();
            };

            list_main = FindViewById<ListView>(Resource.Id.listview);
            txt_sarch = FindViewById<EditText>(Resource.Id.edit);
            iv_pwdClear = FindViewById<ImageView>(Resource.Id.pwdClear);
            Button btn_query = FindViewById<Button>(Resource.Id.Edit_Up);
            Button btn_submit = FindViewById<Button>(Resource.Id.submit);
            Button btn_end = FindViewById<Button>(Resource.Id.end);
            sp_store = FindViewById<Spinner>(Resource.Id.tempsto);
            cb_end = FindViewById<CheckBox>(Resource.Id.checkbox_end);
            txt_piece = FindViewById<TextView>(Resource.Id.num_1);
            txt_num = FindViewById<TextView>(Resource.Id.num_2);
            txt_msg = FindViewById<TextView>(Resource.Id.tongji);

            // Restores the store chosen last time (saved by Sp_store_ItemSelected) and preselects
            // it when it is still among the listed stores.
            string ls_storename = MysysSet.of_GetMySysSet("instortmp", "defaultstor");
            int li_index = -1;
            DataTable adt_store = SqliteHelper.ExecuteDataTable(
                $"select sto_name from store where sto_name not like '%待检%'");
            List<string> juLei = new List<string>();
            juLei.Add("请选择");
            foreach (DataRow row in adt_store.Rows)
            {
                juLei.Add(row["sto_name"].ToString().Trim());
                if (row["sto_name"].ToString().Trim() == ls_storename)
                {
                    // Add one because the picker's position 0 is the placeholder; a store at row
                    // index 2 sits at picker position 3.
                    li_index = adt_store.Rows.IndexOf(row) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, juLei.ToArray());
            // Handler is attached before SetSelection, so preselecting the saved store also runs
            // the location setup for it.
            sp_store.ItemSelected += Sp_store_ItemSelected;
            if (li_index != -1)
            {
                sp_store.SetSelection(li_index);
            }

            outone_lay_location = FindViewById<LinearLayout>(Resource.Id.outone_lay_location);
            outone_txt_location = FindViewById<TextView>(Resource.Id.outone_txt_location);
            outone_edit_location = FindViewById<EditText>(Resource.Id.outone_edit_location);
            outone_btn_scan_location = FindViewById<ImageView>(Resource.Id.outone_btn_scan_location);

            outone_edit_location.TextChanged += (o, e) =>
            {
                // AfterCount is how many characters the edit inserted. Typing a key adds one and
                // does nothing, while a block of two or more inserted at once runs ScanLocation.
                // Its clearing of the box inserts zero characters and so doesn't loop back here.
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation();
                }
            };
            outone_edit_location.KeyPress += (sender, e) =>
            {
                // Enter is consumed so it adds no newline, and it submits the location typed so
                // far.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanLocation();
                }
            };
            // Camera scan for a location. A null result means the user backed out; empty text is
            // ignored silently.
            outone_btn_scan_location.Click += async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");

                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();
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

            layer_main = FindViewById<RelativeLayout>(Resource.Id.layer_main);
            outmany_hint_layer = FindViewById<LinearLayout>(Resource.Id.outmany_hint_layer);
            outmany_hint_text = FindViewById<TextView>(Resource.Id.outmany_hint_text);
            outmany_hint_num = FindViewById<EditText>(Resource.Id.outmany_hint_num);
            outmany_hint_title = FindViewById<TextView>(Resource.Id.outmany_hint_title);
            outmany_hint_cancel = FindViewById<Button>(Resource.Id.outmany_hint_cancel);
            outmany_hint_submit = FindViewById<Button>(Resource.Id.outmany_hint_submit);

            // Empty handler so that taps on the overlay are swallowed while the remainder dialog
            // is open.
            layer_main.Click += delegate { };
            outmany_hint_cancel.Click += (a, b) =>
            {
                UIVisibility(layer_main, ViewStates.Gone);
            };
            // Confirming the remainder dialog runs Outmany_hint_submit_Click, which reads the QR
            // text and supplier from the view Tags set by ManualOutOne and ScanOne.
            outmany_hint_submit.Click += Outmany_hint_submit_Click;

            list_main.ItemClick += List_main_ItemClick;
            list_main.ItemSelected += List_main_ItemSelected;
            list_main.ItemLongClick += List_main_ItemLongClick;
            //提交按钮响应
            btn_submit.Click += Btn_submit_Click;
            //结束按钮响应
            btn_end.Click += Btn_end_Click;
            //键盘清空扫码框
            iv_pwdClear.Click += (o, e) =>
            {
                UIVisibility(iv_pwdClear, ViewStates.Gone);
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            //监控扫码框文本变化
            txt_sarch.TextChanged += (o, e) =>
            {
                // Shows the clear icon once the box has text; hiding it is left to the clear,
                // query and scan paths.
                if (txt_sarch.Text != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Visible);
                    });
                }
            };
            //清空按钮响应
            btn_query.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            };
            //扫码框键盘回车监听
            txt_sarch.KeyPress += (sender, e) =>
            {
                // Enter is swallowed and triggers ScanOne with the box's current text.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanOne();
                }
            };
            btn_scan = FindViewById<ImageView>(Resource.Id.btn_scan);
            // The ZXing scanner needs the application context before any MobileBarcodeScanner is
            // used by the two camera buttons.
            MobileBarcodeScanner.Initialize(Application);
            //扫描按钮响应
            btn_scan.Click += async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");

                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();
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
            // Fills the totals and the list on first show.
            ShowNum();
        }

        /// <summary>
        /// Sums num and piece over pending rows only and then reloads the list. With no pending
        /// rows the sums come back empty, TryParse fails and both show 0. The "0.#" format gives
        /// 2.5 as "2.5" and 3 as "3". GetData updates the list through RunOnUiThread, which is why
        /// this can be called from worker threads.
        /// </summary>
        private void ShowNum()
        {
            string ls_num = SqliteHelper.ExecuteScalar(
                $"select sum(num) from instortmp where isup='N'");
            string ls_piece = SqliteHelper.ExecuteScalar(
                $"select sum(piece) from instortmp where isup='N'");
            decimal ld_num;
            decimal.TryParse(ls_num, out ld_num);
            decimal ld_piece;
            decimal.TryParse(ls_piece, out ld_piece);
            UIText(txt_num, ld_num.ToString("0.#"));
            UIText(txt_piece, ld_piece.ToString("0.#"));

            GetData();
        }

        /// <summary>
        /// 库位扫描
        /// </summary>
        private void ScanLocation(string scantext = "")
        {
            // Camera results are copied into the box first, so typed and scanned locations go
            // through the same path.
            if (!string.IsNullOrEmpty(scantext))
            {
                outone_edit_location.Text = scantext;
            }

            if (outone_edit_location.Text.Trim() == "")
            {
                return;
            }

            string ls_location = outone_edit_location.Text.Trim();
            // The box and the accepted label are cleared before validation, so a rejected code
            // leaves no location accepted and ScanOne will keep refusing scans in a
            // location-managed store.
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";
            Tools.HideKeyboard(this);

            // ReadQRCode.ReadLocation decides whether the text is a location code and leaves its
            // reason in ErrStr on failure.
            if (!ReadQRCode.ReadLocation(ls_location))
            {
                MP3Sound(false);
                ShowAlter(this, ReadQRCode.ErrStr);
                return;
            }

            MP3Sound(true);
            outone_txt_location.Text = ls_location;
            // Focus returns to the goods scan box so the next scan goes there.
            txt_sarch.RequestFocus();
        }

        /// <summary>
        /// Runs on every store change, including the preselection in OnCreate. It resets the
        /// location rule, looks up the store code by display name and then that store's
        /// needlocation flag, shows or hides the location row, and saves the name as the default
        /// for next time.
        /// </summary>
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            IsMustLocation = false;
            string ls_storename = sp_store.SelectedItem?.ToString();
            // The placeholder saves nothing as the default and leaves IsMustLocation false.
            if (ls_storename == "请选择")
            {
                UIVisibility(outone_lay_location, ViewStates.Gone);
                return;
            }

            string ls_sto_code = SqliteHelper.ExecuteScalar(
                $"select sto_code from store where sto_name=@name",
                new string[] { "@name=" + ls_storename });

            string ls_loc = SqliteHelper.ExecuteScalar(
                $"select needlocation from store where sto_code=@code",
                new string[] { "@code=" + ls_sto_code });
            if (!string.IsNullOrEmpty(ls_loc))
            {
                // The flag is trimmed and upper-cased first, so "y" or "Y " both count as Y.
                ls_loc = ls_loc.Trim().ToUpper();
            }

            if (ls_loc == "Y")//需要管理库位
            {
                IsMustLocation = true;
                // The 200 ms delay lets this focus request run after the scan box's RequestFocus
                // at the end of the method, so a location store ends with the cursor in the
                // location box.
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

            // Any location accepted for the previous store is dropped, so each store needs its own
            // location scan.
            outone_txt_location.Text = "";
            MysysSet.of_SetMySysSet("instortmp", "defaultstor", ls_storename);
            //扫码栏默认光标
            txt_sarch.RequestFocus();
        }

        /// <summary>
        /// Stores a remainder row for the scan saved by ManualOutOne. The quantity must parse as an
        /// integer; the QR text is read again from the Tag and piece = quantity / specnum, computed
        /// in decimal. A quantity of 5 with specnum 12 gives about 0.4167 pieces. One remainder row
        /// is allowed per id, and saving one offers to print its label.
        /// </summary>
        private void Outmany_hint_submit_Click(object sender, System.EventArgs e)
        {
            if (outmany_hint_num.Text == "")
            {
                ShowAlter(this, "数量不能为空");
                return;
            }

            int li_pieceno = 0;
            if (!int.TryParse(outmany_hint_num.Text.Trim(), out li_pieceno))
            {
                ShowAlter(this, "数量不正确");
                return;
            }

            UIVisibility(layer_main, ViewStates.Gone);
            Tools.HideKeyboard(this);
            // ScanOne already checked this QR text before opening the dialog, so the parse result
            // is used without checking ErrStr again.
            string qrcode = (string)outmany_hint_num.Tag;
            Hashtable ht = new Hashtable();
            ReadQRCode.ReadGoods(qrcode, out ht);

            decimal ld_piece = 1;
            string ls_id = ht["id"]?.ToString();
            string ls_code = ht["code"]?.ToString();
            string ls_num = ht["num"]?.ToString();
            string ls_seq = ht["seq"]?.ToString();
            string ls_specnum = ht["specnum"]?.ToString();
            string ls_batchseq = ht["batchseq"]?.ToString();
            string ls_validdate = ht["validdate"]?.ToString();


            int li_specnum;
            int.TryParse(ls_specnum, out li_specnum);

            // The cast makes this a decimal division; without it 5 / 12 would become integer 0.
            ld_piece = (decimal)li_pieceno / li_specnum;
            //查询是否已扫描过该箱的尾数
            int li_num = SqliteHelper.ExecuteScalarNum(
                "select sum(num) from instortmp where id=@id and seq=0",
                new string[] { "@id=" + ls_id });
            if (li_num > 0)
            {
                AlertDialog.Builder build = new AlertDialog.Builder(this);
                build.SetTitle("提示");
                build.SetMessage(
                    $"当前产品已录过尾数, 不能重复录入。");
                build.SetNegativeButton("确定", delegate
                {

                });
                build.SetNeutralButton("重新打印", delegate
                {
                    PrintQrcode(ls_id, li_specnum);
                });
                build.SetCancelable(false);
                UIBuilderShow(this, build);
                return;
            }

            MP3Sound(true);
            // The store code is looked up again from the picker's current name, so the row gets
            // whatever store is selected when the dialog is confirmed.
            string ls_sto_code = SqliteHelper.ExecuteScalar(
                $"select sto_code from store where sto_name=@name",
                new string[] { "@name=" + sp_store.SelectedItem?.ToString() });
            Sqlite_create_sql sql = new Sqlite_create_sql("instortmp");
            sql.of_AddCol("id", ls_id);
            sql.of_AddCol("code", ls_code);
            sql.of_AddCol("num", li_pieceno);
            sql.of_AddCol("piece", ld_piece);
            // seq 0 marks this row as the remainder, which the duplicate check above and
            // PrintQrcode both rely on.
            sql.of_AddCol("seq", 0);
            sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sql.of_AddCol("isup", "N");
            sql.of_AddCol("store", ls_sto_code);
            sql.of_AddCol("location", outone_txt_location.Text);
            sql.of_AddCol("batchseq", ls_batchseq);
            sql.of_AddCol("validdate", ls_validdate);
            // The supplier code put into the title Tag by ScanOne becomes the memo; the supplier
            // check in ScanOne compares new scans against the newest memo.
            sql.of_AddCol("memo", (string)outmany_hint_title.Tag);
            sql.of_execute();
            // Refresh before the print prompt, so the totals already include the remainder.
            ShowNum();
            AlertDialog.Builder b = new AlertDialog.Builder(this);
            b.SetTitle("提示");
            b.SetMessage("尾数已保存, 是否打印标贴?");
            b.SetNegativeButton("打印", delegate
            {
                PrintQrcode(ls_id, li_specnum);
            });
            b.SetNeutralButton("取消", delegate
            {
            });
            b.SetCancelable(false);
            UIBuilderShow(this, b);
        }

        /// <summary>
        /// 手工尾数
        /// </summary>
        public void ManualOutOne(string qrcode, string as_name)
        {
            UIVisibility(layer_main, ViewStates.Visible);
            outmany_hint_title.Text = as_name;
            outmany_hint_num.Text = "";
            outmany_hint_num.Tag = qrcode;
        }

        //打印二维码标贴
        private void PrintQrcode(string as_detailid, int ai_specnum)
        {
            string localBluetoothAddress = ErpPrint.DefaulBluetoothAddress;
            string DeviceName = ErpPrint.DefaultBluetoothName;
            if (string.IsNullOrEmpty(localBluetoothAddress))
            {
                AlertDialog.Builder build = new AlertDialog.Builder(this);
                build.SetTitle("提示");
                build.SetMessage(
                    $"未配置蓝牙打印机，无法进行初期盘点。\n点击确定返回主页");
                build.SetNegativeButton("确定", delegate
                {
                    this.StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
                    Finish();
                });
                build.SetCancelable(false);
                UIBuilderShow(this, build);
            }

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                menu.ShowMessage($"正在连接打印机{DeviceName},请稍后...");

                DataTable ldt_one = new DataTable();
                ldt_one = SqliteHelper.ExecuteDataTable(
                    "select code,num,piece,store,location,batchseq,validdate from instortmp where id=@id and seq=0",
                    new string[] { "@id=" + as_detailid });

                // The GetData defaults make a missing row yield empty code and a quantity of 0
                // instead of failing.
                string ls_code = gydatatable.of_GetData(ldt_one, 0, "code", "");
                int li_num = GyConvert.of_ToInt32(
                    gydatatable.of_GetData(ldt_one, 0, "num", ""), 0);
                string ls_BatchSeq = gydatatable.of_GetData(ldt_one, 0, "batchseq");
                DateTime ld_ValidDate = (DateTime)GyConvert.of_ToDatetime(
                    gydatatable.of_GetData(ldt_one, 0, "validdate", ""));

                DataTable ldt_goods = new DataTable();
                ldt_goods = SqliteHelper.ExecuteDataTable(
                    "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno where goo_code=@goo_code",
                new string[] { "@goo_code=" + ls_code });

                string ls_goounit = gydatatable.of_GetData(ldt_goods, 0, "goo_unit");
                string ls_content = gydatatable.of_GetData(ldt_goods, 0, "content");
                string ls_gooname = gydatatable.of_GetData(ldt_goods, 0, "goo_name");
                string ls_goono = gydatatable.of_GetData(ldt_goods, 0, "goo_no");

                string qrcode = $"id={as_detailid};code={ls_code};num={li_num};" +
                                $"seq={0};s={ai_specnum};b={ls_BatchSeq};v={ld_ValidDate.ToString("yyyyMMdd")};";
                // The second label line reads spec count / unit then content; with specnum 12 and
                // unit "box" it begins "12/box".
                string ls_printcontent = $"{ai_specnum.ToString("0.##")}/{ls_goounit} {ls_content}";

                PrientQrCode(ls_printcontent, ls_gooname, ls_goono, qrcode, ls_BatchSeq, ld_ValidDate, 1, li_num, false);
                menu.HideMessage();
            })).Start();
        }

        /// <summary>
        /// Draws one label on label paper and prints it. The batch and valid-date text is put
        /// before the content line. The product name is tidied and prefixed with the goods number,
        /// and two copies of the same QR payload go at the left and right. It sleeps one second
        /// after disconnecting before returning.
        /// </summary>
        private void PrientQrCode(string content, string gooname, string goono,
    string qrcode, string BatchSeq, DateTime ValidDate,
    int print_num, int num, bool printend)
        {
            //输出信息
            string bt = $"批次:{BatchSeq} 有效期:{ValidDate.ToString("yyyyMMdd")}";
            content = bt + " " + content;
            MergePrint print = new MergePrint(ErpPrint.DefaulBluetoothAddress,
                   PaperType.LabelPaper);
            // On a failed connection the printer's error is shown and nothing is drawn.
            if (!print.Connect())
            {
                ShowAlter(this, print.ErrMsg);
                return;
            }
            print.drawInit(75, 50);
            gooname = gooname.Trim();
            // Only one pass is made, so a double space becomes single but longer runs of spaces
            // are only shortened; full-width parentheses become ASCII ones.
            gooname = gooname.Replace("  ", " ");
            gooname = gooname.Replace("（", "(");
            gooname = gooname.Replace("）", ")");
            string ls_return = "";
            gooname = goono + " " + gooname;
            int li_len = Tools.StrLength(gooname);
            // Width is measured by Tools.StrLength. Below 24 the whole name fits on the first line
            // in size 2 and the goods number goes on the line below. Otherwise the first 24-width
            // chunk goes on line one and what is left after removing that chunk takes the goods
            // number's place on line two.
            if (li_len < 24)
            {
                print.drawText(gooname, 15, 25, 2);
            }
            else
            {
                string ls_str = Tools.StrLengthGB(gooname, 24);
                ls_return = gooname.Replace(ls_str, "");
                print.drawText(ls_str, 15, 25, 2);
                goono = ls_return;
            }
            print.drawText(goono, 15, 80, 1);
            print.drawText(content, 15, 140, 1);
            print.drawText("数量:" + num.ToString(), 228, 210, 1);
            // The remainder marker is printed only when printend is true; PrintQrcode always
            // passes false.
            if (printend)
            {
                print.drawText("【尾数】", 218, 240, 1);
            }
            print.drawText(print_num.ToString(), 265, 310, 1);
            print.drawQRcode(qrcode, 15, 180, 5);
            print.drawQRcode(qrcode, 350, 180, 5);
            print.drawPrint();
            print.Disconnect();
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// 扫描进仓
        /// </summary>
        private void ScanOne(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }

            if (txt_sarch.Text.Trim() == "")
            {
                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
                return;
            }

            //点击扫码框输入二维码后回车扫描出库
            string ls_sarch = txt_sarch.Text.Trim();
            // The text and checkbox state are captured and both inputs reset before any check, so
            // a failed scan never leaves the remainder box ticked for the next one.
            bool lb_end = cb_end.Checked;
            txt_sarch.Text = "";
            cb_end.Checked = false;
            string ls_storename = sp_store.SelectedItem?.ToString();

            if (ls_storename == "请选择")
            {
                MP3Sound(false);
                ShowAlter(this, "请选择进仓仓库");
                txt_sarch.RequestFocus();
                return;
            }

            // The rule comes from Sp_store_ItemSelected; an accepted location is the only thing
            // that fills outone_txt_location.
            if (IsMustLocation && outone_txt_location.Text == "")
            {
                MP3Sound(false);
                ShowAlter(this, "当前仓库需要管理库位,\n请先扫描库位码");
                outone_txt_location.RequestFocus();
                return;
            }

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                Hashtable ht = new Hashtable();
                // ReadGoods fills the table from the QR text, and a non-empty ErrStr means it
                // could not be read.
                ReadQRCode.ReadGoods(ls_sarch, out ht);
                if (ReadQRCode.ErrStr != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    });
                    Tools.HideKeyboard(this);
                    RunOnUiThread(() =>
                    {
                        txt_sarch.RequestFocus();
                    });
                    MP3Sound(false);
                    ShowAlter(this, ReadQRCode.ErrStr);
                    return;
                }

                string ls_sto_code = SqliteHelper.ExecuteScalar(
                    $"select sto_code from store where sto_name=@name",
                    new string[] { "@name=" + ls_storename });

                string ls_id = ht["id"]?.ToString();
                string ls_code = ht["code"]?.ToString();
                string ls_num = ht["num"]?.ToString();
                string ls_seq = ht["seq"]?.ToString();
                string ls_specnum = ht["specnum"]?.ToString();
                string ls_batchseq = ht["batchseq"]?.ToString();
                string ls_validdate = ht["validdate"]?.ToString();
                // id, code, num and seq must all be present, and num, seq and specnum must all
                // parse. If any of these fails, the code drops to the generic bad-format message
                // at the end of the thread.
                if (!string.IsNullOrEmpty(ls_id) &&
                    !string.IsNullOrEmpty(ls_code) &&
                    !string.IsNullOrEmpty(ls_num) &&
                    !string.IsNullOrEmpty(ls_seq))
                {
                    decimal ld_num;
                    decimal ld_piece = 1;
                    int li_seq;
                    int li_specnum;
                    if (decimal.TryParse(ls_num, out ld_num) &&
                        int.TryParse(ls_seq, out li_seq) &&
                        int.TryParse(ls_specnum, out li_specnum))
                    {
                        // Pieces are quantity over specnum in decimal: num 30 with specnum 12 is
                        // 2.5 pieces.
                        ld_piece = ld_num / li_specnum;

                        string ls_sql = "select goo_code,goo_no,goo_name,goo_unit,spec,content from goodsno where goo_code=@goo_code";
                        DataTable ldt_goods = new DataTable();
                        ldt_goods = SqliteHelper.ExecuteDataTable(ls_sql, new string[] { "@goo_code=" + ls_code });
                        // Exactly one local goods row must match the code; zero or several both
                        // count as not found. On success the status line shows 1*specnum and the
                        // product name.
                        if (ldt_goods != null && ldt_goods.Rows.Count == 1)
                        {
                            UIText(txt_msg, "规格:1*" + li_specnum.ToString() + " " + ldt_goods.Rows[0]["goo_name"]?.ToString());
                        }
                        else
                        {
                            MP3Sound(false);
                            ShowAlter(this, $"未找到该二维码对应的产品资料,code:{ls_code}");
                            RunOnUiThread(() =>
                            {
                                txt_sarch.RequestFocus();
                            });
                            return;
                        }

                        DataTable ldt_verifyResult = new DataTable();
                        if (!IsLogin(menu)) { return; }

                        // Remote lookup by label id. A result other than "OK" is shown with the
                        // id, and an empty table means the inspection data has no record of the
                        // label.
                        string ls_verifyResult = ERPGet.GetBatchFind(ls_id, out ldt_verifyResult);
                        if (ls_verifyResult != "OK")
                        {
                            MP3Sound(false);
                            ShowAlter(this, ls_verifyResult + "\r\nid:" + ls_id);
                            RunOnUiThread(() => { txt_sarch.RequestFocus(); });
                            return;
                        }

                        if (ldt_verifyResult == null || ldt_verifyResult.Rows.Count == 0)
                        {
                            MP3Sound(false);
                            ShowAlter(this, $"质检表中未找到该二维码信息,\nid:{ls_id}");
                            RunOnUiThread(() =>
                            {
                                txt_sarch.RequestFocus();
                            });
                            return;
                        }

                        string cus_code = gydatatable.of_GetData(ldt_verifyResult, 0, "cus_code");
                        string goo_code = gydatatable.of_GetData(ldt_verifyResult, 0, "goo_code");
                        string isquality = gydatatable.of_GetData(ldt_verifyResult, 0, "isquality");
                        string noticenum = gydatatable.of_GetData(ldt_verifyResult, 0, "noticenum");

                        // The goods code from the inspection record must equal the one in the QR
                        // text, so a label can't be scanned under another product.
                        if (goo_code != ls_code)
                        {
                            MP3Sound(false);
                            ShowAlter(this, $"此二维码信息与质检表不对应,\nid:{ls_id}, code:{goo_code}");
                            RunOnUiThread(() =>
                            {
                                txt_sarch.RequestFocus();
                            });
                            return;
                        }

                        // X (failed) and Y (passed) are both refused; only other isquality values
                        // may enter the pending-inspection store.
                        if (isquality == "X")
                        {
                            MP3Sound(false);
                            ShowAlter(this, $"此二维码质检不合格，不允许进待检仓,\nid:{ls_id}");
                            RunOnUiThread(() =>
                            {
                                txt_sarch.RequestFocus();
                            });
                            return;
                        }

                        if (isquality == "Y")
                        {
                            MP3Sound(false);
                            ShowAlter(this, $"此二维码已质检合格，不允许进待检仓,\nid:{ls_id}");
                            RunOnUiThread(() =>
                            {
                                txt_sarch.RequestFocus();
                            });
                            return;
                        }

                        // Remainder branch: the supplier code and QR text go to the dialog through
                        // view Tags, and nothing is inserted here; Outmany_hint_submit_Click does
                        // that.
                        if (lb_end)
                        {
                            RunOnUiThread(() =>
                            {
                                outmany_hint_title.Tag = cus_code;
                                ManualOutOne(ls_sarch, ldt_goods.Rows[0]["goo_name"]?.ToString());
                            });
                            return;
                        }

                        // The newest local row's memo holds the supplier of the current intake,
                        // and a different supplier is refused while any rows exist. Clearing the
                        // table removes this restriction.
                        string ls_memo = SqliteHelper.ExecuteScalar(
                            $"select memo from instortmp order by insdate desc limit 1");
                        if (!string.IsNullOrEmpty(ls_memo))
                        {
                            if (ls_memo != cus_code)
                            {
                                MP3Sound(false);
                                ShowAlter(this,
                                    $"不能同时对不同供应商的品种进行入库操作,\n" +
                                    $"当前已入库的供应商:{ls_memo}\n" +
                                    $"当前扫描的供应商:{cus_code}");
                                RunOnUiThread(() =>
                                {
                                    txt_sarch.RequestFocus();
                                });
                                return;
                            }
                        }

                        // A label id and seq pair may be stored only once, so rescanning the same
                        // label is refused.
                        int li_num1 = SqliteHelper.ExecuteScalarNum(
                            $"select count(*) from instortmp where id=@id and seq=@seq",
                            new string[] { "@id=" + ls_id, "@seq=" + ls_seq });
                        if (li_num1 > 0)
                        {
                            MP3Sound(false);
                            ShowAlter(this, $"此二维码已经扫描,不能重复扫描");
                            RunOnUiThread(() =>
                            {
                                txt_sarch.RequestFocus();
                            });
                            return;
                        }

                        // Only one product may be pending at a time: when a pending row has a
                        // different code, the user is told to upload it first. No error sound is
                        // played on this path.
                        string ls_goo = SqliteHelper.ExecuteScalar(
                            $"select code from instortmp where isup='N'");
                        if (!string.IsNullOrEmpty(ls_goo))
                        {
                            if (ls_goo != ls_code)
                            {
                                string ls_goo_name = SqliteHelper.ExecuteScalar(
                                    "select goo_name from goodsno where goo_code=@goo_code",
                                    new string[] { "@goo_code=" + ls_goo });
                                ShowAlter(this,
                                    $"{ls_goo_name}\r\n未上传,请先处理此品种再扫下一个品种.");
                                return;
                            }
                        }

                        // A normal scan row with the label's own seq, isup 'N' so it counts as
                        // pending, the current store code and location, and the supplier code as
                        // memo.
                        Sqlite_create_sql sql = new Sqlite_create_sql("instortmp");
                        sql.of_AddCol("id", ls_id);
                        sql.of_AddCol("code", ls_code);
                        sql.of_AddCol("num", ld_num);
                        sql.of_AddCol("piece", ld_piece);
                        sql.of_AddCol("seq", li_seq);
                        sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        sql.of_AddCol("isup", "N");
                        sql.of_AddCol("store", ls_sto_code);
                        sql.of_AddCol("location", outone_txt_location.Text);
                        sql.of_AddCol("batchseq", ls_batchseq);
                        sql.of_AddCol("validdate", ls_validdate);
                        sql.of_AddCol("memo", cus_code);
                        sql.of_execute();
                        
                        ShowNum();

                        MP3Sound(true);
                        RunOnUiThread(() =>
                        {
                            UIVisibility(iv_pwdClear, ViewStates.Gone);
                        });
                        Tools.HideKeyboard(this);
                        RunOnUiThread(() =>
                        {
                            txt_sarch.RequestFocus();
                        });
                        return;
                    }
                }

                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
                RunOnUiThread(() =>
                {
                    txt_sarch.RequestFocus();
                });
                MP3Sound(false);
                ShowAlter(this, "扫描的二维码格式不正确,请重新扫描");
            })).Start();
        }

        /// <summary>
        /// 提交
        /// </summary>
        private void Btn_submit_Click(object sender, System.EventArgs e)
        {
            int li_num = SqliteHelper.ExecuteScalarNum(
                $"select count(*) from instortmp where isup='N'");
            if (li_num <= 0)
            {
                MP3Sound(false);
                ShowAlter(this, "没有需要上传的数据");
                Tools.HideKeyboard(this);
                return;
            }

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                if (!IsLogin(menu)) { return; }
                menu.ShowMessage("正在上传,请稍后...");
                if (ErpSend.SendInStoreTmp())
                {
                    MP3Sound(true);
                    ShowNum();
                    RunOnUiThread(() =>
                    {
                        outone_txt_location.Text = "";
                        outone_txt_location.RequestFocus();
                    });
                }

                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();
            })).Start();
        }

        /// <summary>
        /// 结束
        /// </summary>
        private void Btn_end_Click(object sender, System.EventArgs e)
        {
            int li_notup = SqliteHelper.ExecuteScalarNum(
                $"select count(*) from instortmp where isup='N'");
            if (li_notup > 0)
            {
                MP3Sound(false);
                ShowAlter(this, "有未上传的品种，请先上传品种");
                Tools.HideKeyboard(this);
                return;
            }

            string ls_detailid = SqliteHelper.ExecuteScalar(
                $"select id from instortmp order by insdate desc limit 1");
            if (string.IsNullOrEmpty(ls_detailid))
            {
                MP3Sound(false);
                ShowAlter(this, "没有数据,无法结束入库");
                Tools.HideKeyboard(this);
                return;
            }

            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                if (!IsLogin(menu)) { return; }
                menu.ShowMessage("正在上传,请稍后...");
                if (ErpSend.SendInStoreTmpEnd())
                {
                    MP3Sound(true);
                    ShowNum();
                }

                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();
            })).Start();
        }

        /// <summary>
        /// Prints one bill as a roll-paper receipt on a worker thread. It recovers the bill number
        /// from the picker text, turns Bluetooth on if needed, connects, and finds the header row
        /// in ldt_inputone by bill number. It then draws the header, one two-line block per goods
        /// row in ldt_inputgoods, and a footer whose positions grow with the row count.
        /// </summary>
        private void PrintInputOne(DataTable ldt_inputone, DataTable ldt_inputgoods, string billtext)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(delegate ()
            {
                // Strips the prefix and cuts at the first comma; picker text "单号:R001,<time>"
                // gives "R001".
                string bill_no = billtext.Replace("单号:", "");
                bill_no = bill_no.Substring(0, bill_no.IndexOf(","));

                string localBluetoothAddress = ErpPrint.DefaulBluetoothAddress;
                string DeviceName = ErpPrint.DefaultBluetoothName;
                if (string.IsNullOrEmpty(localBluetoothAddress))
                {
                    AlertDialog.Builder build = new AlertDialog.Builder(this);
                    build.SetTitle("提示");
                    build.SetMessage(
                        $"未配置蓝牙打印机，无法进行初期盘点。\n点击确定返回主页");
                    build.SetNegativeButton("确定", delegate
                    {
                        this.StartActivity(new Android.Content.Intent(this,
                         typeof(MainActivity)));
                        Finish();
                    });
                    build.SetCancelable(false);
                    UIBuilderShow(this, build);
                }

                ErpPrint.localAdapter = BluetoothAdapter.DefaultAdapter;
                if (ErpPrint.localAdapter == null)
                {
                    menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                    return;
                }

                menu.ShowMessage($"准备打印{DeviceName},请稍后...");
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    ErpPrint.localAdapter.Enable();
                    // Waits up to 50 × 100 ms, about five seconds, for the adapter to come on
                    // after Enable, then checks again below.
                    for (int i = 0; i < 50 && !ErpPrint.localAdapter.IsEnabled; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }

                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    menu.HideMessage();
                    AlertDialog.Builder build = new AlertDialog.Builder(this);
                    build.SetTitle("提示");
                    build.SetMessage(
                        $"无法打开蓝牙,打印机:{DeviceName}\r\n点击确定返回主页");
                    build.SetNegativeButton("确定", delegate
                    {
                        this.StartActivity(new Android.Content.Intent(this,
                         typeof(MainActivity)));
                        Finish();
                    });
                    build.SetCancelable(false);
                    UIBuilderShow(this, build);
                    return;
                }

                menu.ShowMessage($"正在连接打印机{ErpPrint.DefaultBluetoothName}...");
                MergePrint print = new MergePrint(ErpPrint.DefaulBluetoothAddress,
                      PaperType.RollPaper);
                if (!print.Connect())
                {
                    ShowAlter(this, print.ErrMsg);
                    return;
                }
                // Single quotes are doubled because the bill number sits inside a DataTable filter
                // string; the first matching row is used.
                DataRow ldr_one = ldt_inputone.Select($"inp_no='{bill_no.Replace("'", "''")}'")[0];
                string inp_no = gydatatable.of_GetData(ldr_one, "inp_no");
                string inp_humanname = gydatatable.of_GetData(ldr_one, "inp_human");
                string sto_name = gydatatable.of_GetData(ldr_one, "sto_name");
                string memo = gydatatable.of_GetData(ldr_one, "memo");
                DateTime inp_date = (DateTime)GyConvert.of_ToDatetime(
                    gydatatable.of_GetData(ldr_one, "inp_date"));
                string cus_name = gydatatable.of_GetData(ldr_one, "cus_name");
                // The third argument is the fallback value when the column is empty.
                string director = gydatatable.of_GetData(ldr_one, "director", "admin");
                string companyname = gydatatable.of_GetData(ldr_one, "companyname");
                string qc = gydatatable.of_GetData(ldr_one, "qc", "admin");
                string hu = ErpEntity.UserName;
                string storage = gydatatable.of_GetData(ldr_one, "storage", "admin");
                int book_num = ldt_inputgoods.Rows.Count;

                // Paper height grows 90 units per goods row. With 2 rows li_length is 780, and 780
                // / 8 + 10 is 97 + 10 = 107 in integer division.
                int li_length = 600 + book_num * 90;
                print.drawInit(75, li_length / 8 + 10);

                // Centers the company name with 12 minus half its Tools.StrLength width in leading
                // spaces; a width of 10 gives 7 spaces and a width of 24 or more gives none.
                int space_num = 12 - Tools.StrLength(companyname) / 2;
                string space = "";
                if (space_num > 0)
                {
                    for (int i = 0; i < space_num; i++)
                    {
                        space += " ";
                    }
                }
                companyname = space + companyname;
                print.drawText($"{companyname}", 2, 10, 2);
                print.drawText($"包材进仓单:{inp_no}", 2, 80, 2);
                print.drawText($"日期:{inp_date.ToString("yyyy/MM/dd")} 录入人:{inp_humanname} 仓库:{sto_name}", 2, 140, 1);
                print.drawText($"供应商:{cus_name}", 2, 170, 1);
                print.drawLine(10, 215, 500, 215, 2);

                print.drawText("产品编码    产品名称", 2, 230, 1);
                print.drawText("净含量  规格    件数  数量   批号", 2, 260, 1);
                print.drawLine(10, 305, 500, 305, 2);
                // Each goods row takes 90 units of height, at y = 320 + 90·i and 350 + 90·i; with
                // 2 rows the lines sit at 320/350 and 410/440.
                foreach (DataRow row in ldt_inputgoods.Rows)
                {
                    string inm_goods = gydatatable.of_GetData(row, "inm_goods").Trim();
                    decimal inm_quanty = GyConvert.of_ToDecimal(gydatatable.of_GetData(row, "inm_quanty").Trim());
                    string inprice = gydatatable.of_GetData(row, "inprice").Trim();
                    string batchseq = gydatatable.of_GetData(row, "batchseq").Trim();
                    DateTime validdate = GyConvert.of_ToDatetime(gydatatable.of_GetData(row, "validdate"));
                    string inp_loc = gydatatable.of_GetData(row, "location").Trim();

                    // Product number, name, content and spec come from local goods data; missing
                    // content or spec print as "/", and a missing specnum counts as 1.
                    DataTable ldt_goods = SqliteHelper.ExecuteDataTable(
                        "select goo_no,goo_name,content,spec,specnum from goodsno where goo_code=@inm_goods",
                        new string[] { "@inm_goods=" + inm_goods });
                    string goo_no = gydatatable.of_GetData(ldt_goods, 0, "goo_no").Trim();
                    string goo_name = gydatatable.of_GetData(ldt_goods, 0, "goo_name").Trim().Replace("  ", " ");
                    string content = gydatatable.of_GetData(ldt_goods, 0, "content", "/").Trim();
                    string spec = gydatatable.of_GetData(ldt_goods, 0, "spec", "/").Trim();
                    string specnum = gydatatable.of_GetData(ldt_goods, 0, "specnum", "1").Trim();
                    // Pieces are quantity over specnum shown with up to two decimals: 36 / 12
                    // prints "3" and 30 / 12 prints "2.5".
                    string pieceno = (inm_quanty / GyConvert.of_ToDecimal(specnum)).ToString("0.##");

                    print.drawText($"{Tools.PadRight(goo_no, 12, ' ')}{goo_name}", 2, 320 + 90 * ldt_inputgoods.Rows.IndexOf(row), 1);
                    print.drawText($"{Tools.PadRight(content, 8, ' ')}{Tools.PadRight(spec, 8, ' ')}{Tools.PadRight(pieceno, 6, ' ')}{Tools.PadRight(inm_quanty.ToString("0.##"), 7, ' ')}{batchseq}"
                        , 2, 350 + 90 * ldt_inputgoods.Rows.IndexOf(row), 1);
                }

                // The footer starts below the last goods block; with 2 rows the line is at 490 and
                // the signature lines at 510 and 540.
                print.drawLine(10, 310 + book_num * 90, 500, 310 + book_num * 90, 2);
                print.drawText($"主管：{Tools.PadRight(director, 14, ' ')}QC：{qc}", 10, 330 + book_num * 90, 1);
                print.drawText($"作业人员：{Tools.PadRight(hu, 10, ' ')}仓储部：{storage}", 10, 360 + book_num * 90, 1);
                print.drawText($"[备注]:{memo}", 10, 430 + book_num * 90, 1);
                print.drawText($"[打印时间]:{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}", 10, 460 + book_num * 90, 1);

                //测试间距
                print.drawText(".", 10, 570 + book_num * 90, 1);
                print.drawPrint();
                print.Disconnect();
                System.Threading.Thread.Sleep(500);
                menu.HideMessage();
            })).Start();
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        private void GetData()
        {
            string ls_sql = @"select id,code,sum(num)as num,sum(piece)as piece,store,
                        location,batchseq,validdate,goo_no,goo_name,isup
                        from instortmp,goodsno
                        where instortmp.code=goodsno.goo_code
                        group by id,code,store,location,batchseq,validdate,goo_no,goo_name,isup";
            adt_main = new DataTable();
            adt_main = SqliteHelper.ExecuteDataTable(ls_sql);
            RunOnUiThread(() =>
            {
                list_main.Adapter = new InStorTmpAdapter(this, adt_main);
            });
        }

        /// <summary>
        /// Highlights the tapped row. Only the currently visible child views are reset to white,
        /// since ListView reuses views for off-screen rows.
        /// </summary>
        public void List_main_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            for (int i = 0; i < list_main.ChildCount; i++)
            {
                View view = list_main.GetChildAt(i);

                view.SetBackgroundColor(Color.Rgb(255, 255, 255));
            }

            e.View.SetBackgroundColor(Color.Rgb(196, 237, 255));

        }

        /// <summary>
        /// Long press offers the product photo screen for the row's goods code and name, taken from
        /// adt_main at the pressed position.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            DataRow dr = adt_main.Rows[e.Position];
            string ls_goocode = dr["code"]?.ToString();
            string ls_gooname = dr["goo_name"]?.ToString();

            AlertDialog alertDialog = null;
            AlertDialog.Builder builder1 = null;
            builder1 = new AlertDialog.Builder(this);

            string[] players = new string[] { "查看图片" };
            alertDialog = builder1.SetIcon(Android.Resource.Drawable.IcDialogAlert).SetTitle("").SetItems(players, (_o, _e) =>
            {
                string select = players[_e.Which];
                Intent intentMy = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("goocode", ls_goocode.Trim());
                bundle.PutString("gooname", ls_gooname.Trim());
                intentMy.PutExtras(bundle);
                intentMy.SetClass(this, typeof(GoodsPhotoActivity));
                StartActivity(intentMy);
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

        /// <summary>
        /// On Back, MainActivity is opened and this screen finished before the base handler runs.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Android.Content.Intent(this,
                typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Back is caught on key down, which opens MainActivity, finishes this screen and returns
        /// true to consume the event; every other key goes to the base dispatcher.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Android.Content.Intent(this,
                typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
