/*
 * Loads a material requisition plan by scanned bill number, lists its detail lines, and for each
 * scanned material QR code uploads one issue record and prints a label. Search handles both kinds
 * of scan: text that ReadQRCode.ReadGoods accepts is a material, anything else must pass a
 * bill-number format check and goes to GetBill. GetBill stores the fetched header, details and
 * bill number in adt_main, adt_detail and as_billno, which GetData, the upload and PrientQrCode
 * all read. A bill must be loaded and a store chosen before a material scan; after each upload the
 * bill is fetched again.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace erp.print
{
    [Activity(Label = "原料领料计划明细")]
    public class GetMaterPlanDetailActivity : BaseActivity
    {
        /// <summary>
        /// Bill number of the loaded plan; it starts as a placeholder shown in the title, is
        /// replaced by GetBill on a successful load, and is sent with every upload and printed on
        /// each label.
        /// </summary>
        private string as_billno;
        private ListView list_main;
        private EditText txt_sarch;
        private ImageView iv_pwdClear;
        private Spinner sp_store;
        private Spinner sp_type;
        private TitleBar menu;
        /// <summary>
        /// Header and detail tables of the loaded plan, replaced together by GetBill; a material
        /// scan is refused while either is null or empty.
        /// </summary>
        DataTable adt_main;
        DataTable adt_detail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.main_getmatermain_plan_detail);
            as_billno = "[未扫描单号]";
            this.menu = new TitleBar(this, string.Format("计划单号:{0}", as_billno), new string[] { "返回首页" });
            this.menu.Menu1_Click += (o, e) =>
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(MainActivity));
                this.StartActivity(intent);
                this.Finish();
            };
            this.menu.Back_Click += (o, e) =>
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(MainActivity));
                this.StartActivity(intent);
                this.Finish();
            };
            txt_sarch = FindViewById<EditText>(Resource.Id.getoutountdetail_saoma);
            iv_pwdClear = FindViewById<ImageView>(Resource.Id.getmatermaindetail_iv_delete);
            Button btn_seach = FindViewById<Button>(Resource.Id.getoutountdetail_search);
            list_main = FindViewById<ListView>(Resource.Id.getoutountdetail_mainlist);
            // The default store is kept in settings under this activity's name and the key
            // defaultstor; Sp_store_ItemSelected writes it back whenever a real store is chosen.
            string ls_defaulstor = baseclass.MysysSet.of_GetMySysSet("GetMaterPlanDetailActivity", "defaultstor");//默认仓库
            int li_pos = -1;//默认仓库索引
            #region 初始化库位
            sp_store = FindViewById<Spinner>(Resource.Id.getmatermaindetail_sp_store);
            sp_type = FindViewById<Spinner>(Resource.Id.getmatermaindetail_sp_jindu);
            DataTable ldt_store = baseclass.SqliteHelper.ExecuteDataTable("select sto_name from store");
            List<string> list = new List<string>();
            // Position 0 is a placeholder, so store rows are shifted by one in the spinner.
            list.Add("请选择");
            foreach (DataRow dr in ldt_store.Rows)
            {
                list.Add(dr["sto_name"].ToString().Trim());
                if (dr["sto_name"].ToString().Trim() == ls_defaulstor)
                {
                    // Row index plus one accounts for the placeholder: a match on the third store
                    // row (index 2) selects spinner position 3. With duplicate names the last
                    // match wins.
                    li_pos = ldt_store.Rows.IndexOf(dr) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, list.ToArray());
            sp_store.ItemSelected += Sp_store_ItemSelected;
            // With no saved default, or a saved name no longer in the store table, the spinner
            // stays on the placeholder and Search refuses scans until a store is picked.
            if (li_pos != -1)
            {
                sp_store.SetSelection(li_pos);
            }

            // 全部 shows every detail row; the other two entries are filtered in GetData.
            sp_type.Adapter = new SpinnerAdapter(this, new string[] { "全部", "未领完", "已领完" });
            sp_type.ItemSelected += Sp_type_ItemSelected;

            btn_seach.Click += (o, e) =>
            {
                // The text is cleared here and handed to Search as an argument, which writes it
                // back into the box before reading it, so the button and the Enter key go through
                // the same read.
                string ls_input = txt_sarch.Text;
                txt_sarch.Text = "";
                this.UIVisibility(iv_pwdClear, ViewStates.Gone);
                Tools.HideKeyboard(this);
                Search(ls_input);
            };
            txt_sarch.KeyPress += (sender, e) =>
            {
                // Enter calls Search with no argument, so it reads the box as typed or filled by a
                // scanner; other keys are marked unhandled so the EditText still receives them.
                if (e.KeyCode == Keycode.Enter)
                {
                    Search();
                }
                else
                {
                    e.Handled = false;
                }
            };
            #endregion
            iv_pwdClear.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            this.txt_sarch.RequestFocus();
        }
        
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string ls_store_name = sp_store.SelectedItem?.ToString();
            // Choosing the placeholder leaves the saved default as it was.
            if (ls_store_name == "请选择")
            {
                return;
            }
            baseclass.MysysSet.of_SetMySysSet("GetMaterPlanDetailActivity", "defaultstor", ls_store_name);
        }

        private void Sp_type_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

            // Changing the filter only rebuilds the list from adt_detail already in memory;
            // nothing is fetched again.
            GetData();
        }
        /// <summary>
        /// 显示明细界面
        /// </summary>
        private void GetData()
        {
            // Replacing the ListView adapter is posted to the UI thread.
            RunOnUiThread(() =>
           {
               // With no detail rows loaded the current adapter is left untouched.
               if (this.adt_detail != null && this.adt_detail.Rows.Count > 0)
               {
                   DataTable ldt_show = this.adt_detail;
                   if (!string.IsNullOrEmpty(this.sp_type.SelectedItem?.ToString()))
                   {
                       string as_show = this.sp_type.SelectedItem?.ToString();
                       switch (as_show)
                       {
                           case "未领完":
                               {
                                   // DataTable.Select applies the filter expression; Clone copies
                                   // only the schema and ImportRow copies each match in, so the
                                   // filtered table is separate from adt_detail. Example:
                                   // PlanGetNum 10 with FactGetNum 4 falls here, while 10 with 10
                                   // goes to 已领完.
                                   DataRow[] adcw_find = ldt_show.Select("PlanGetNum > FactGetNum");
                                   DataTable ldt_cw = ldt_show.Clone();
                                   for (int i = 0; i < adcw_find.Length; i++)
                                   {
                                       ldt_cw.ImportRow(adcw_find[i]);
                                   }
                                   ldt_show = ldt_cw;
                               }
                               break;
                           case "已领完":
                               {
                                   DataRow[] adcw_find = ldt_show.Select("PlanGetNum <= FactGetNum");
                                   DataTable ldt_cw = ldt_show.Clone();
                                   for (int i = 0; i < adcw_find.Length; i++)
                                   {
                                       ldt_cw.ImportRow(adcw_find[i]);
                                   }
                                   ldt_show = ldt_cw;
                               }
                               break;
                       }
                   }
                   // A new adapter is built on every call, with the full or the filtered table.
                   list_main.Adapter = new GetMaterPlanDetailAdapter(this, ldt_show);
               }
           });
        }
        /// <summary>
        /// 扫描二维码获取包材领料计划单信息
        /// </summary>
        public void Search(string as_scan = "")
        {
            Tools.HideKeyboard(this);
            // An argument from the search button is written back into the box so both entry paths
            // read the same field.
            if (!string.IsNullOrEmpty(as_scan))
            {
                txt_sarch.Text = as_scan;
            }
            string ls_saoma = txt_sarch.Text.Trim();
            // The box is cleared before validation so the next scan starts empty whatever happens
            // below.
            this.txt_sarch.Text = "";
            if (ls_saoma == "")
            {
                this.UIVisibility(iv_pwdClear, ViewStates.Gone);
                return;
            }
            // A store must be picked before any scan, bill or material, because its code goes into
            // the upload.
            if (sp_store.SelectedItem?.ToString() == "请选择")
            {
                MP3Sound(false);
                ShowAlter(this, "请选择仓库", "提示：");
                this.txt_sarch.RequestFocus();
                return;
            }
            // The spinner shows store names, so the store code is looked up by name in the local
            // store table.
            string as_store = baseclass.SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + this.sp_store.SelectedItem?.ToString());
            Hashtable ht_info = new Hashtable();
            // A true result from ReadGoods means the text is a material QR code; otherwise the
            // text is treated as a bill number in the else branch.
            if (ReadQRCode.ReadGoods(ls_saoma, out ht_info))
            {
                #region 扫描成品物料二维码
                // A true result with a non-empty ReadQRCode.ErrStr is still rejected, and that
                // text is shown.
                if (!(ReadQRCode.ErrStr == ""))
                {
                    this.RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                    Tools.HideKeyboard(this);
                    this.txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                    return;
                }
                // A material can only be matched against a loaded plan, so a bill must have been
                // scanned first.
                if (this.adt_main == null || this.adt_main.Rows.Count == 0
                    || this.adt_detail == null || this.adt_detail.Rows.Count == 0)
                {
                    this.RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                    Tools.HideKeyboard(this);
                    this.txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "请先扫描单据上的二维码", "提示：");
                    return;
                }
                string ls_id = ht_info["id"]?.ToString();
                string ls_code = ht_info["code"]?.ToString();
                string ls_num = ht_info["num"]?.ToString();
                string ls_seq = ht_info["seq"]?.ToString();
                string ls_specnum = ht_info["specnum"]?.ToString();
                string ls_batchseq = ht_info["batchseq"]?.ToString();
                string ls_validdate = ht_info["validdate"]?.ToString();
                // Single quotes are doubled so the code is a valid filter literal: A'1 becomes
                // 'A''1'. Only the first matching detail row is used later.
                DataRow[] ladrw_find = this.adt_detail.Select("MaterCode='" + ls_code?.Replace("'", "''") + "'");
                if (ladrw_find == null || ladrw_find.Length <= 0)
                {
                    // For a code not in this plan the product name is read from the local goodsno
                    // table only for the message.
                    string ls_goodsname = baseclass.SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", "@code=" + ls_code);//成品名称
                    if (string.IsNullOrEmpty(ls_goodsname))
                    {
                        ls_goodsname = "[未找到]";
                    }
                    this.RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                    Tools.HideKeyboard(this);
                    this.txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, $"扫描的二维码不在当前的领料明细内,扫描的产品为:\n{ls_goodsname}", "提示：");
                    return;
                }
                //领料上传=》物料出库
                new Thread(() =>
                {
                    //搜索扫描的物料
                    DataRow row = ladrw_find[0];
                    // Upload and printing run on a worker thread; the matched row and the scan
                    // values were captured before it started, while as_billno is read from the
                    // activity.
                    string ls_DetailID = baseclass.gydatatable.of_GetData(row, "DetailID", "");
                    DataTable ldt = new DataTable();
                    // The upload table carries type M, the plan's bill number and the matched
                    // DetailID with the scanned id, code, quantity, sequence, store, batch and
                    // validity; the scanned quantity is also sent as noticenum.
                    baseclass.gydatatable.of_AddColumn(ldt, "type", "M");
                    baseclass.gydatatable.of_AddColumn(ldt, "billno", this.as_billno);
                    baseclass.gydatatable.of_AddColumn(ldt, "detailid", ls_DetailID);
                    baseclass.gydatatable.of_AddColumn(ldt, "id", ls_id);
                    baseclass.gydatatable.of_AddColumn(ldt, "code", ls_code);
                    baseclass.gydatatable.of_AddColumn(ldt, "num", ls_num);
                    baseclass.gydatatable.of_AddColumn(ldt, "seq", ls_seq);
                    baseclass.gydatatable.of_AddColumn(ldt, "store", as_store);
                    baseclass.gydatatable.of_AddColumn(ldt, "batchseq", ls_batchseq);
                    baseclass.gydatatable.of_AddColumn(ldt, "validdate", ls_validdate);
                    baseclass.gydatatable.of_AddColumn(ldt, "memo", "");
                    baseclass.gydatatable.of_AddColumn(ldt, "noticenum", ls_num);
                    // When IsLogin fails the thread returns before anything is uploaded or
                    // printed.
                    if (!IsLogin(menu)) return;
                    menu.ShowMessage("正在上传,请稍后...");
                    // On upload failure ErpSend.Msg is shown and no label is printed.
                    if (!ErpSend.SendGetMaterPlanMain(as_billno, ldt))
                    {
                        menu.HideMessage();
                        ShowAlter(this, ErpSend.Msg, "上传结果:");
                        return;
                    }
                    string ls_bluetoothaddress = ErpPrint.DefaulBluetoothAddress;
                    string ls_bluetootname = ErpPrint.DefaultBluetoothName;
                    // Without a configured printer address a non-cancelable dialog offers the way
                    // back to MainActivity.
                    if (string.IsNullOrEmpty(ls_bluetoothaddress))
                    {
                        AlertDialog.Builder delet_dialog = new AlertDialog.Builder(this);
                        delet_dialog.SetTitle("提示");
                        delet_dialog.SetMessage("未配置蓝牙打印机，无法进行初期盘点。\n点击确定返回主页");
                        delet_dialog.SetNegativeButton("确定", (a, b) =>
                        {
                            this.StartActivity(new Intent(this, typeof(MainActivity)));
                            this.Finish();
                            return;
                        });
                        delet_dialog.SetCancelable(false);
                        UIBuilderShow(this, delet_dialog);
                    }
                    menu.ShowMessage($"正在连接打印机{ls_bluetootname},请稍后...");
                    // A label is printed only after a successful upload.
                    this.PrientQrCode(ls_id, ls_code, ls_num, ls_seq, ls_specnum);
                    menu.HideMessage();
                    Thread.Sleep(200);
                    Tools.HideKeyboard(this);
                    // Reloading the bill on the UI thread refreshes FactGetNum and the list so the
                    // new quantities show.
                    this.RunOnUiThread(() =>
                   {
                       this.txt_sarch.RequestFocus();
                       GetBill(as_billno);
                   });
                }).Start();
                #endregion
            }
            else
            {
                //扫描的单号
                string ls_billno = ls_saoma;
                if (ls_billno == "") return;
                // A bill number must be 3 to 20 characters with none of & = : ; + , or a space;
                // these separators appear in key=value; text like the payload PrientQrCode prints,
                // so such text is not taken for a bill number. Example: PL0001 passes, AB is too
                // short.
                if (ls_billno.IndexOf("&") != -1
                    || ls_billno.IndexOf("=") != -1
                    || ls_billno.IndexOf(":") != -1
                    || ls_billno.IndexOf(";") != -1
                    || ls_billno.IndexOf("+") != -1
                    || ls_billno.IndexOf(",") != -1
                    || ls_billno.IndexOf(" ") != -1
                    || ls_billno.Length < 3
                    || ls_billno.Length > 20)
                {
                    this.RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                    Tools.HideKeyboard(this);
                    this.txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码格式不正确,未被识别为有效的包材领料计划单号,请重新扫描", "提示：");
                    this.txt_sarch.RequestFocus();
                    return;
                }
                GetBill(ls_billno);
            }
        }
        /// <summary>
        /// 打印二维码
        /// </summary>
        /// <param name="as_id">id号码</param>
        /// <param name="as_code">物料编码</param>
        /// <param name="as_num">物料主计量数量</param>
        /// <param name="as_seq">序号</param>
        /// <param name="as_specnum">S后面的规格数量</param>
        private void PrientQrCode(string as_id, string as_code, string as_num, string as_seq, string as_specnum)
        {
            // Label header fields come from the first row of adt_main.
            string ls_sbmc = baseclass.gydatatable.of_GetData(adt_main, 0, "facilityno");//设备名称
            string ls_cjmc = baseclass.gydatatable.of_GetData(adt_main, 0, "schedulingshopname");//车间
            string ls_ghddh = baseclass.gydatatable.of_GetData(adt_main, 0, "schedulingnum");//挂号单
            string ls_ghdh = baseclass.gydatatable.of_GetData(adt_main, 0, "schedulingbillno");//挂号单号
            string ls_gdh = baseclass.gydatatable.of_GetData(adt_main, 0, "lotno");//工单
            string ls_memo = baseclass.gydatatable.of_GetData(adt_main, 0, "memo");//备注
            string ls_halfname = baseclass.gydatatable.of_GetData(adt_main, 0, "HalfName");//半成品名称
            // Search has already found a row for this code before calling, so index 0 exists on
            // that path.
            DataRow[] adrw_find = this.adt_detail.Select("MaterCode='" + as_code?.Replace("'", "''") + "'");
            DataRow row = adrw_find[0];
            string ls_detailid = baseclass.gydatatable.of_GetData(row, "DetailID", "");
            string ls_billno = baseclass.gydatatable.of_GetData(row, "BillNo", "");
            string ls_gcode = baseclass.gydatatable.of_GetData(row, "goo_code", "");
            string ls_goopiecenum = baseclass.gydatatable.of_GetData(row, "GoodsPlanPieceNum", "");
            string ls_goonum = baseclass.gydatatable.of_GetData(row, "GoodsPlanNum", "");
            string ls_materno = baseclass.gydatatable.of_GetData(row, "MaterCode", "");
            string ls_planget = baseclass.gydatatable.of_GetData(row, "PlanGetNum", "");
            string ls_factget = baseclass.gydatatable.of_GetData(row, "FactGetNum", "");
            string ls_plan_produceno = baseclass.gydatatable.of_GetData(row, "produceplanno", "");
            string ls_produceid = baseclass.gydatatable.of_GetData(row, "ProduceID", "");
            string ls_plan_gid = baseclass.gydatatable.of_GetData(row, "getproducePlanID", "");
            string ls_mainplanno = baseclass.gydatatable.of_GetData(row, "MainPlanNo", "");
            string ls_batchseq = baseclass.gydatatable.of_GetData(row, "BatchSeq", "");
            string ls_validdate = baseclass.gydatatable.of_GetData(row, "ValidDate", "");

            string ls_location = baseclass.gydatatable.of_GetData(row, "Location", "");
            string ls_maanum = baseclass.gydatatable.of_GetData(row, "MaterNo", "");
            string ls_name = baseclass.gydatatable.of_GetData(row, "MaterName", "");
            string ls_specunit = baseclass.gydatatable.of_GetData(row, "materunit", "");
            string ls_done = baseclass.gydatatable.of_GetData(row, "HaveGeted", "");
            string ls_num = baseclass.gydatatable.of_GetData(row, "StockNum", "");
            string ls_reparaumtaernum = baseclass.gydatatable.of_GetData(row, "repairmaternum", "");
            string ls_backmaternum = baseclass.gydatatable.of_GetData(row, "backmaternum", "");

            decimal ld_mainnum = 0;
            // An unparseable quantity prints as 0.
            decimal.TryParse(as_num, out ld_mainnum);

            // QR payload in key=value; form with the bill number, material code, spec quantity,
            // DetailID and main quantity; the format 0.###### turns 12.500 into 12.5.
            string ls_testprint = string.Format("no={0};code={1};s={2};id={3};num={4};",
                this.as_billno,
                as_code,
                as_specnum,
                ls_detailid,
                ld_mainnum.ToString("0.######"));

            string ls_startzu = string.Format("单号:{0}", as_billno);
            // The material number is lower-cased and padded to 10 characters so the name after a
            // shorter number starts at the same column.
            string ls_type = string.Format("原料编码:{0} 原料名称:{1}", ls_maanum.ToLower().PadRight(10, ' '), ls_name);
            string ls_info = string.Format("生产设备:{0}  生产车间:{1}", ls_sbmc.ToLower(), ls_cjmc);
            // Replace collapses each pair of spaces once, so four spaces become two, not one.
            string ls_halfgoods = string.Format("半成品:{0}", ls_halfname.Replace("  ", " ").Trim());
            MergePrint label = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
            // If the Bluetooth connection fails, ErrMsg is shown and nothing is printed; the
            // caller still goes on to reload the bill.
            if (!label.Connect())
            {
                ShowAlter(this, label.ErrMsg, "提示：");
                return;
            }
            // Drawing happens between drawInit and drawPrint, and the connection is closed after
            // printing.
            label.drawInit(75, 50);
            label.drawText(ls_startzu, 15, 25, 2);
            label.drawText(ls_type, 15, 95, 1);
            label.drawText(ls_info, 15, 130, 1);
            label.drawText(ls_halfgoods, 15, 160, 1);
            // The format 0.00#### keeps at least two decimals: 12.5 prints as 12.50 and 3 as 3.00.
            label.drawText(ld_mainnum.ToString("0.00####"), 220, 220, 1);
            label.drawText("KG", 220, 245, 1);
            // The same payload is drawn twice, at two horizontal positions on the label.
            label.drawQRcode(ls_testprint, 15, 200, 5);
            label.drawQRcode(ls_testprint, 350, 200, 5);
            label.drawPrint();
            label.Disconnect();
            // A pause after disconnecting before the caller continues.
            Thread.Sleep(500);
        }

        /// <summary>
        /// 根据单号获取领料单
        /// </summary>
        /// <param name="ls_billno">单号</param>
        private void GetBill(string ls_billno)
        {
            // Without a login nothing is fetched and the current plan stays loaded.
            if (!this.IsLogin(this.menu)) return;
            menu.ShowMessage("正在获取包材领料计划信息,请稍后...");
            DataTable ldt_main = new DataTable();
            DataTable ldt_detail = new DataTable();
            // ERPGet returns OK on success and otherwise a message shown as is; the fetched tables
            // replace the current ones only when the result is OK and the header has rows.
            string ls_return = ERPGet.GetMaterPlanMain(ls_billno, out ldt_main, out ldt_detail);
            menu.HideMessage();
            if (ls_return != "OK")
            {
                MP3Sound(false);
                AlertDialog.Builder delet_dialog = new AlertDialog.Builder(this);
                delet_dialog.SetTitle("提示");
                delet_dialog.SetMessage(ls_return);
                delet_dialog.SetNegativeButton("确定", (a, b) => { return; });
                UIBuilderShow(this, delet_dialog);
                this.txt_sarch.RequestFocus();
            }
            else if (ldt_main == null || ldt_main.Rows.Count == 0)
            {
                MP3Sound(false);
                AlertDialog.Builder delet_dialog = new AlertDialog.Builder(this);
                delet_dialog.SetTitle("提示");
                delet_dialog.SetMessage(string.Format("没有查询到相关记录,单号:{0}", ls_billno));
                delet_dialog.SetNegativeButton("确定", (a, b) => { return; });
                UIBuilderShow(this, delet_dialog);
                this.txt_sarch.RequestFocus();
            }
            else
            {
                // Both tables and the bill number are swapped in together, then the title is
                // updated and the list rebuilt with the current filter.
                MP3Sound(true);
                this.adt_main = ldt_main;
                this.adt_detail = ldt_detail;
                this.as_billno = ls_billno;
                this.menu.Title = string.Format("计划单号:{0}", ls_billno);
                GetData();
            }
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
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
            // A Back key press is caught before normal dispatch and returns to MainActivity;
            // returning true consumes it.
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
