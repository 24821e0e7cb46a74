/*
 * Runs the scanning screen for picking packaging materials against a plan. A plan-number scan
 * downloads the plan's detail lines into the local table getpackplandetail, and each goods QR scan
 * records a picked quantity in pdagetpackplandetail. Search is the hub: a goods scan passes
 * through IsGetGooos (one unfinished goods at a time), an optional batch-priority prompt built
 * from originalTable, and then BillUpdate.AddGetPackPlanDetail; SendGoods uploads once the
 * recorded amount covers the remaining need. ManualOutOne and Outmany_hint_submit_Click collect a
 * leftover "tail" quantity through an overlay, and Btn_lack_Click rewrites a recorded quantity as
 * a shortage. The fields billno, position, detailid, as_store and ishint carry state between these
 * steps, and GetData re-reads the list and totals after each change.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Data;
using System.Threading;
using Android.Content.Res;
using baseclass;
using Android.Text;
using Android.Graphics;
using Android.Provider;
using System.Net.Sockets;
using static erp.print.CheckGoodsActivity;
using ZXing;
using static erp.print.OutOneActivity;

namespace erp.print
{
    [Activity(Label = "包材领料计划明细")]
    public class GetPackPlanDetailActivity : BaseActivity
    {
        /// <summary>
        /// Index into adt_main of the row last clicked or handled by ManualOutOne; it stays -1
        /// until then, and Outmany_hint_submit_Click reads the row at this index.
        /// </summary>
        public int position = -1;
        /// <summary>
        /// Plan number; it is set only after a successful plan download in Search and is not read
        /// from the intent or the saved bundle, so at start it is null, GetData returns early and
        /// the title asks for a scan.
        /// </summary>
        private string billno;
        /// <summary>
        /// Fixed to "P" in OnCreate and handed back to MainActivity by the back and return-menu
        /// handlers.
        /// </summary>
        private string billtype;
        private ListView list_main;
        /// <summary>
        /// Rows shown in list_main; a list position equals a row index here, so the click handlers
        /// index this table directly with e.Position.
        /// </summary>
        private DataTable adt_main;
        /// <summary>
        /// Server detail table kept from the last plan download, used only for the batch-priority
        /// prompt through its batchall column; while it is null or empty that prompt is skipped.
        /// </summary>
        private DataTable originalTable;
        private EditText txt_sarch;
        private TextView txt_totalnum;
        private TextView txt_totalpda;
        private TextView txt_checkgooname;
        private ImageView iv_pwdClear;
        private Spinner sp_store;
        private Button btn_lack;
        private TitleBar menu;
        private LinearLayout ll_store;
        public string detailid;
        public string gooname;
        /// <summary>
        /// Overlay holding the tail-quantity form; it is shown by ManualOutOne and hidden by cancel
        /// or submit.
        /// </summary>
        private RelativeLayout layer_main;
        private LinearLayout outmany_hint_layer;
        private RadioButton outmany_hint_lack;
        private EditText outmany_hint_num;
        private TextView outmany_hint_title;
        private Button outmany_hint_cancel;
        private Button outmany_hint_submit;
        /// <summary>
        /// Store code resolved from the spinner's store name on each Search and passed to
        /// AddGetPackPlanDetail, including from the tail submit.
        /// </summary>
        private string as_store;
        /// <summary>
        /// Set when the user chooses to continue after the batch-priority prompt, so the repeated
        /// Search skips the prompt once; Search resets it to false before recording.
        /// </summary>
        private bool ishint;

        /// <summary>
        /// Builds the title-bar menu, store spinner, tail overlay and scan box, then loads whatever
        /// plan billno names and focuses the scan box.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.getpackplandetail);
            billtype = "P";
            // Saved state only produces a toast; nothing from the bundle is restored, so a
            // recreated screen starts with no plan loaded.
            if (savedInstanceState != null)
            {
                string name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }
            // billno is still null at this point, so the check after the menu handlers replaces
            // this title with the scan prompt.
            menu = new TitleBar(this, string.Format("计划单号:{0}", billno),
                new string[] {
                        "返回包材领料计划单",
                "删除未上传记录",
                        "删除已上传记录"
                });
            menu.Menu1_Click += delegate (object o, EventArgs e)
            {
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("billno", billno);
                bundle.PutString("billtype", billtype);
                intent.PutExtras(bundle);
                intent.SetClass(this, typeof(MainActivity));
                StartActivity(intent);
                Finish();
            };
            // Deletes every unuploaded pick row, across all plans rather than only billno, after
            // confirmation; when the count is zero nothing is deleted and an alert is shown
            // instead.
            menu.Menu2_Click += (o, e) =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("确认删除未上传的记录吗?");
                builder.SetNegativeButton("确定", new EventHandler<DialogClickEventArgs>((a, b) =>
                {
                    int li_num = SqliteHelper.ExecuteScalarNum(@"select count(*) from pdagetpackplandetail where isup='N' or isup is null");
                    if (li_num <= 0)
                    {
                        txt_sarch.RequestFocus();
                        ShowAlter("没有未上传单据", "提示：");
                        return;
                    }
                    int li_res = SqliteHelper.ExecuteNonQuery(@"delete from pdagetpackplandetail where isup='N' or isup is null");
                    // Only a negative result counts as failure; after success GetData re-reads so
                    // the pdanum column and the PDA total drop the deleted quantities.
                    if (li_res < 0)
                    {
                        ShowAlter("删除失败");
                        return;
                    }
                    GetData();
                    txt_sarch.RequestFocus();
                    ShowAlter("删除成功");
                }));
                builder.SetNeutralButton("取消", new EventHandler<DialogClickEventArgs>((a, b) =>
                {
                    txt_sarch.RequestFocus();
                }));
                builder.SetCancelable(false);
                UIBuilderShow(builder);
            };
            // Deletes uploaded pick rows; in SQL a row whose isup is null does not satisfy
            // isup<>'N', so such rows are neither counted nor deleted here.
            menu.Menu3_Click += delegate (object o, EventArgs e)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("确认删除已上传的记录吗?");
                builder.SetNegativeButton("确定", new EventHandler<DialogClickEventArgs>((a, b) =>
                {
                    int li_num = SqliteHelper.ExecuteScalarNum(@"select count(*) from pdagetpackplandetail where isup<>'N'");
                    if (li_num <= 0)
                    {
                        txt_sarch.RequestFocus();
                        ShowAlter("没有已上传单据", "提示：");
                        return;
                    }
                    int li_res = SqliteHelper.ExecuteNonQuery(@"delete from pdagetpackplandetail where isup<>'N'");
                    if (li_res < 0)
                    {
                        ShowAlter("删除失败");
                        return;
                    }
                    GetData();
                    txt_sarch.RequestFocus();
                    ShowAlter("删除成功");
                }));
                builder.SetNeutralButton("取消", new EventHandler<DialogClickEventArgs>((a, b) =>
                {
                    return;
                }));
                builder.SetCancelable(false);
                UIBuilderShow(builder);
            };
            menu.Back_Click += delegate (object o, EventArgs e)
            {
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("billno", billno);
                bundle.PutString("billtype", billtype);
                intent.PutExtras(bundle);
                intent.SetClass(this, typeof(MainActivity));
                StartActivity(intent);
                Finish();
            };

            if (string.IsNullOrEmpty(billno)) { menu.Title = "[请扫描单号]"; }
            txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            Button btn_clear = FindViewById<Button>(Resource.Id.btn_clear);
            btn_lack = FindViewById<Button>(Resource.Id.btn_lack);
            list_main = FindViewById<ListView>(Resource.Id.list_main);
            txt_totalnum = FindViewById<TextView>(Resource.Id.txt_totalnum);
            txt_totalpda = FindViewById<TextView>(Resource.Id.txt_totalpda);
            txt_checkgooname = FindViewById<TextView>(Resource.Id.txt_checkgooname);
            ll_store = FindViewById<LinearLayout>(Resource.Id.ll_store);
            var currentDatabasePath = SqliteHelper.GetDataBasePath("");
            // When the database file name is exactly ".db" (no user part), settings are pointed at
            // the base connection and UserDB is rebuilt as "comname/username" from them.
            if (!string.IsNullOrEmpty(currentDatabasePath) && Path.GetFileName(currentDatabasePath) == ".db"
                )
            {
                MysysSet.dbConn = BaseSql.baseDBConnect;
                string comname = MysysSet.of_GetMySysSet("default", "comname");
                string username = MysysSet.of_GetMySysSet("default", "username");
                SqliteHelper.UserDB = string.Format("{0}/{1}", comname, username);
            }
            // Default store name remembered from the last spinner choice by Sp_store_ItemSelected.
            string as_store1 = MysysSet.of_GetMySysSet("GetPackPlanDetail", "defaultstor");
            int selectindex = -1;
            sp_store = FindViewById<Spinner>(Resource.Id.sp_store);
            // Loads store names for the spinner, skipping stores whose name contains 待检.
            var store_table = SqliteHelper.ExecuteDataTable(@"select sto_name from store where sto_name not like '%待检%'");
            // A null table means the query failed; OnCreate returns here, so the overlay, scan box
            // and list handlers below are never wired and GetData is not called.
            if (store_table == null)
            {
                ShowAlter("获取仓库列表错误:\r\n" + SqliteHelper.GetDataBasePath(""));
                return;
            }
            // The placeholder "请选择" takes spinner index 0, so a store's spinner index is its row
            // index plus one; for example the third store row (index 2) selects spinner item 3.
            List<string> list = new List<string>();
            list.Add("请选择");
            foreach (DataRow row in store_table.Rows)
            {
                list.Add(row["sto_name"].ToString().Trim());
                if (row["sto_name"].ToString().Trim() == as_store1)
                {
                    selectindex = store_table.Rows.IndexOf(row) + 1;
                }
            }
            sp_store.Adapter = new SpinnerAdapter(this, list.ToArray());
            sp_store.ItemSelected += Sp_store_ItemSelected;
            if (selectindex != -1)
            {
                sp_store.SetSelection(selectindex);
            }
            else
            {
                sp_store.SetSelection(0);
            }
            layer_main = FindViewById<RelativeLayout>(Resource.Id.layer_main);
            outmany_hint_layer = FindViewById<LinearLayout>(Resource.Id.outmany_hint_layer);
            outmany_hint_lack = FindViewById<RadioButton>(Resource.Id.outmany_hint_lack);
            outmany_hint_num = FindViewById<EditText>(Resource.Id.outmany_hint_num);
            outmany_hint_title = FindViewById<TextView>(Resource.Id.outmany_hint_title);
            outmany_hint_cancel = FindViewById<Button>(Resource.Id.outmany_hint_cancel);
            outmany_hint_submit = FindViewById<Button>(Resource.Id.outmany_hint_submit);
            // An empty click handler makes the overlay clickable, so taps on it are consumed
            // instead of reaching the views underneath.
            layer_main.Click += (a, b) =>
            {
                return;
            };
            outmany_hint_cancel.Click += (a, b) =>
            {
                UIVisibility(layer_main, ViewStates.Gone);
            };
            outmany_hint_submit.Click += Outmany_hint_submit_Click;
            btn_clear.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            // The shortage button is wired but hidden on start.
            btn_lack.Click += Btn_lack_Click;
            btn_lack.Visibility = ViewStates.Gone;
            // Enter runs Search on the whole text and clears the box; other keys set Handled to
            // false so the EditText still processes them normally.
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                if (e.KeyCode == Keycode.Enter)
                {
                    Search(txt_sarch.Text);
                    txt_sarch.Text = "";
                }
                else
                {
                    e.Handled = false;
                }
            };
            // Covers scanners that append a newline to the text instead of sending an Enter key
            // event.
            txt_sarch.AddTextChangedListener(new MyEditorActionListener(this));
            iv_pwdClear.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            list_main.ItemClick += List_main_ItemClick;
            list_main.ItemSelected += List_main_ItemSelected;
            list_main.ItemLongClick += List_main_ItemLongClick;
            GetData();
            txt_sarch.RequestFocus();
        }

        /// <summary>
        /// Saves the chosen store name as the default; choosing the placeholder returns early, so
        /// the previous default stays.
        /// </summary>
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string as_store = sp_store.SelectedItem?.ToString();
            if (as_store == "请选择")
            {
                return;
            }
            MysysSet.of_SetMySysSet("GetPackPlanDetail", "defaultstor", as_store);
        }

        /// <summary>
        /// Reloads the list and both totals for billno from SQLite; it does nothing until a plan
        /// has been downloaded.
        /// </summary>
        private void GetData()
        {
            if (string.IsNullOrEmpty(billno)) { return; }
            // pdanum sums unuploaded picked quantities for each detail line, and isup takes the
            // isup value of a pick row for that line, defaulting to 'N' when there is none.
            string ls_sql = @"select billno,detailid,plangetnum,factgetnum,getpackplandetail.batchseq,getpackplandetail.validdate,getpackplandetail.location,getpackplandetail.isbarcode,
                    goodsno.goo_code,goodsno.goo_no,goodsno.goo_name,goodsno.goo_unit,goodsno.specnum,goodsno.spec,goodsno.content,goodsno.goodfunc,goodsno.barcode,
                    (select ifnull(SUM(num),0) from pdagetpackplandetail where pdagetpackplandetail.detailid=getpackplandetail.detailid and (isup='N' or isup is null)) as pdanum,
                    ifnull((select isup from pdagetpackplandetail where pdagetpackplandetail.detailid=getpackplandetail.detailid),'N') as isup
                    from getpackplandetail LEFT OUTER JOIN goodsno 
                    on getpackplandetail.goo_code=goodsno.goo_code 
                    where billno=@billno";
            adt_main = new DataTable();
            adt_main = SqliteHelper.ExecuteDataTable(ls_sql, "@billno=" + billno);
            // Remaining plan quantity is sum(plangetnum - factgetnum); for example, lines with
            // 10-4 and 5-5 give 6, and an empty result is turned into "0" before parsing.
            string ls_totalnum = SqliteHelper.ExecuteScalar(@"select sum(plangetnum-factgetnum) from getpackplandetail where billno=@billno", "@billno=" + billno);
            string pad_totalnum_str = SqliteHelper.ExecuteScalar(@"select SUM(num) from pdagetpackplandetail where billno=@billno and (isup='N' or isup is null)", "@billno=" + billno);
            if (ls_totalnum == "") { ls_totalnum = "0"; }
            // TryParse leaves the PDA total at 0 when there are no unuploaded rows and the sum is
            // empty.
            decimal.TryParse(pad_totalnum_str, out decimal pad_totalnum);
            // Views are set through RunOnUiThread so that callers on any thread can use GetData.
            RunOnUiThread(() =>
            {
                list_main.Adapter = new GetPackPlanDetailAdapter(this, adt_main);
                // "0.###" shows at most three decimals, so 12.5000 is displayed as "12.5".
                txt_totalnum.Text = decimal.Parse(ls_totalnum).ToString("0.###");
                txt_totalpda.Text = pad_totalnum.ToString("0.###");
            });
            Thread.Sleep(50);
        }

        private void List_main_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            
        }
        /// <summary>
        /// Offers a single action that opens GoodsPhotoActivity with the row's trimmed goods code
        /// and name.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            var row = adt_main.Rows[e.Position];
            string ls_goocode = row["goo_code"]?.ToString();
            string ls_gooname = row["goo_name"]?.ToString();
            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new AlertDialog.Builder(this);
            var players = new String[] { "查看图片" };
            alertDialog = builder.SetIcon(Resource.Drawable.camera)
                .SetTitle("")
                .SetItems(players, (_o, _e) =>
                {
                    string name = players[_e.Which];
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("goocode", ls_goocode.Trim());
                    bundle.PutString("gooname", ls_gooname.Trim());
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(GoodsPhotoActivity));
                    StartActivity(intent);
                })
                .Create();
            alertDialog.Show();
            RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }
        public void List_main_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only the list's currently attached child views are reset to white before the clicked
            // view is highlighted.
            for (int i = 0; i < list_main.ChildCount; i++)
            {
                View view1 = list_main.GetChildAt(i);
                view1.SetBackgroundColor(Color.Rgb(255, 255, 255));
            }
            e.View.SetBackgroundColor(Color.Rgb(196, 237, 255));
            // Records the selection in position, detailid and gooname, and shows the goods name;
            // nothing is recorded or uploaded by a click.
            position = e.Position;
            var row = adt_main.Rows[e.Position];
            gooname = row["goo_name"]?.ToString();
            detailid = row["detailid"]?.ToString();
            string ls_plangetnum = row["plangetnum"]?.ToString();
            string ls_factgetnum = row["factgetnum"]?.ToString();
            string ls_goo_code = row["goo_code"]?.ToString();
            decimal.TryParse(ls_plangetnum, out decimal ldec_plangetnum);
            decimal.TryParse(ls_factgetnum, out decimal ldec_factgetnum);
            decimal ldec_quanty_need = ldec_plangetnum - ldec_factgetnum;
            txt_checkgooname.Text = gooname;
        }
        /// <summary>
        /// Decides whether a detail line goes straight to upload or needs a tail quantity entered
        /// in the overlay; isend with a barcode line uploads at once.
        /// </summary>
        public void ManualOutOne(int position, bool isend = false)
        {
            var row = adt_main.Rows[position];
            this.position = position;
            gooname = row["goo_name"]?.ToString();
            detailid = row["detailid"]?.ToString();
            string ls_plangetnum = row["plangetnum"]?.ToString();
            string ls_factgetnum = row["factgetnum"]?.ToString();
            string ls_goo_code = row["goo_code"]?.ToString();
            string ls_isbarcode = row["isbarcode"]?.ToString();
            if (isend && ls_isbarcode == "Y")
            {
                SendGoods(ls_goo_code);
                return;
            }
            // A barcode line needs a pending pick ID, which BillUpdate keeps after a scan that it
            // could not fully record; without it the user is told to scan a code first.
            if (string.IsNullOrEmpty(BillUpdate.GetGetPackPlanDetailID) && ls_isbarcode == "Y") {
                RunOnUiThread(() =>{
                    txt_sarch.RequestFocus();
                });
                MP3Sound(false);
                ShowAlter("请先扫描任意一个需要补尾数的产品二维码", "提示：");
                return;
            }
            decimal.TryParse(ls_plangetnum, out decimal ldec_plangetnum);
            decimal.TryParse(ls_factgetnum, out decimal ldec_factgetnum);
            decimal ldec_quanty_need = ldec_plangetnum - ldec_factgetnum;
            txt_checkgooname.Text = gooname;
            outmany_hint_lack.Text = gooname;
            // Applies the one-goods-at-a-time rule before anything else is written.
            if (!IsGetGooos(ls_goo_code))
            {
                txt_sarch.RequestFocus();
                return;
            }
            decimal ldec_pdanum = SqliteHelper.ExecuteScalarNum(@"select SUM(num) from pdagetpackplandetail where detailid=@detailid and (isup='N' or isup is null)", "@detailid=" + detailid);
            // A negative result from ExecuteScalarNum is treated as nothing recorded.
            if (ldec_pdanum < 0) { ldec_pdanum = 0; }
            // A non-barcode line that already has a recorded quantity is uploaded without asking
            // for a tail.
            if (ldec_pdanum > 0 && ls_isbarcode == "N")
            {
                SendGoods(ls_goo_code);
                return;
            }
            // The overlay is prefilled with the shortfall; for example, plan 100, fact 40 and
            // recorded 48 give a need of 60, so 12 is suggested. When the need is already covered,
            // the line is uploaded instead.
            if (ldec_quanty_need > ldec_pdanum)
            {
                outmany_hint_title.Text = string.Format("请填领料尾数,当前数量还差{0}", (ldec_quanty_need - ldec_pdanum).ToString("0.###"));
                outmany_hint_num.Text = (ldec_quanty_need - ldec_pdanum).ToString("0.###");
            }
            else
            {
                SendGoods(ls_goo_code);
                return;
            }
            UIVisibility(layer_main, ViewStates.Visible);
            RunOnUiThread(() =>{
                outmany_hint_num.RequestFocus();
            });
        }

        //存储补尾
        private void Outmany_hint_submit_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            var row = adt_main.Rows[position];
            gooname = row["goo_name"]?.ToString();
            detailid = row["detailid"]?.ToString();
            string ls_plangetnum = row["plangetnum"]?.ToString();
            string ls_factgetnum = row["factgetnum"]?.ToString();
            string ls_goo_code = row["goo_code"]?.ToString();
            string li_specnum = row["specnum"]?.ToString();
            string isbarcode = row["isbarcode"]?.ToString();
            // Unparseable numbers become 0 through TryParse, so a row with an empty specnum
            // rejects any non-negative tail on a barcode line.
            decimal.TryParse(li_specnum, out decimal ldec_specnum);
            decimal.TryParse(ls_plangetnum, out decimal ldec_plangetnum);
            decimal.TryParse(ls_factgetnum, out decimal ldec_factgetnum);
            decimal ldec_quanty = ldec_plangetnum - ldec_factgetnum;
            string num = outmany_hint_num.Text;
            if (num == "")
            {
                ShowAlter("领料数量不能为空", "提示：");
                return;
            }
            decimal.TryParse(num, out decimal li_num);
            // For barcode goods the tail must be smaller than the spec count; with specnum 50, an
            // entry of 50 is refused and 49 passes.
            if(li_num>=ldec_specnum && isbarcode!="N")
            {
                ShowAlter("补料数量不能大于规格数，当前品种规格数为:"+ldec_specnum.ToString("0.##"), "提示：");
                return;
            }
            decimal pda_num = SqliteHelper.ExecuteScalarNum(@"select SUM(num) from pdagetpackplandetail where detailid=@detailid and (isup='N' or isup is null)", "@detailid=" + detailid);
            if (pda_num < 0) { pda_num = 0; }
            // Refuses only when recorded plus entered exceeds the need; with need 60 and 48
            // recorded, 12 passes (and uploads below) while 13 is refused.
            if (ldec_quanty < pda_num + li_num)
            {
                ShowAlter("领料数量不能大于或等于计划数量", "提示：");
                return;
            }
            new Thread(() =>
            {
                menu.ShowMessage("正在提交...");
                UIVisibility(layer_main, ViewStates.Gone);
                Thread.Sleep(200);
                // Uses the pending pick ID if one exists, otherwise "0", and clears it so it is
                // used only once.
                string as_getpackdetailid = "0";
                if (!string.IsNullOrEmpty(BillUpdate.GetGetPackPlanDetailID)) {
                    as_getpackdetailid = BillUpdate.GetGetPackPlanDetailID;
                    BillUpdate.GetGetPackPlanDetailID = "";
                }
                // Barcode lines reuse the hashtable BillUpdate kept from the last scan;
                // non-barcode lines get a fresh one with batchseq "0" and a fixed validity date.
                Hashtable getPackPlanDetailHatable = BillUpdate.GetPackPlanDetailHatable;
                if (isbarcode == "N") {
                    getPackPlanDetailHatable = new Hashtable();
                    getPackPlanDetailHatable.Add("batchseq", "0");
                    getPackPlanDetailHatable.Add("validdate", "2022-02-02");
                }
                if (!BillUpdate.AddGetPackPlanDetail(this.billno, detailid, num, ls_goo_code,as_getpackdetailid,"9999", "P",as_store,getPackPlanDetailHatable, out string ls_error))
                {
                    menu.HideMessage();
                    MP3Sound(false);
                    ShowAlter(ls_error, "提示：");
                    // Passes the plan number back through Search so the plan can be reloaded after
                    // a failed save.
                    Search(billno);
                    RunOnUiThread(() =>
                    {
                        txt_sarch.RequestFocus();
                    });
                    return;
                }
                menu.HideMessage();
                if(isbarcode== "N")
                {
                    SendGoods(ls_goo_code);
                    return;
                }
                // An exact match means the line is now complete and is uploaded; a smaller total
                // just plays the success sound.
                if(ldec_quanty== pda_num+li_num)
                {
                    SendGoods(ls_goo_code);
                    return;
                }
                MP3Sound(true);
            }).Start();
        }

        //存储并上传
        private void SendGoods(string goocode)
        {
            Tools.HideKeyboard(this);
            string sql = @"select count(*) from pdagetpackplandetail where billno=@billno and (isup='N' or isup is null) and code=@code";
            int li_num = SqliteHelper.ExecuteScalarNum(sql, "@billno=" + billno,"@code="+goocode);
            // Query errors are read from SqliteHelper.SqlErr rather than from the returned count.
            if (!string.IsNullOrEmpty(SqliteHelper.SqlErr))
            {
                ShowAlter("查询未上传品种出错:" + SqliteHelper.SqlErr, "提示：");
                RunOnUiThread(() =>
                {
                    txt_sarch.RequestFocus();
                });
                return;
            }
            if (li_num == 0)
            {
                ShowAlter("没有没有未上传记录", "提示：");
                RunOnUiThread(() =>
                {
                    txt_sarch.RequestFocus();
                });
                return;
            }
            new Thread(() =>
            {
                // Nothing is uploaded unless IsLogin succeeds for the title bar.
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage("正在上传,请稍后...");
                if (ErpSend.SendGetPackPlanMain(billno,goocode))
                {
                    // After a successful upload, local rows for the goods are deleted only when
                    // the id query returns "0"; the plan is then re-fetched through Search(billno)
                    // on the UI thread.
                    string tempid = SqliteHelper.ExecuteScalar(@"select id from pdagetpackplandetail where billno=@billno and code=@code", "@billno=" + billno, "@code="+goocode);
                    if (tempid == "0") {
                        SqliteHelper.ExecuteNonQuery(@"delete from pdagetpackplandetail where billno=@billno and code=@code", "@billno=" + billno, "@code=" + goocode);
                    }
                    MP3Sound(true);
                    menu.HideMessage();
                    ShowAlter(ErpSend.Msg, "上传结果:");
                    RunOnUiThread(() =>
                    {
                        Search(billno);
                        txt_sarch.RequestFocus();
                    });
                    return;
                }
                // On failure the local rows are kept, so the goods stays the unfinished one for
                // IsGetGooos until it is uploaded.
                MP3Sound(false);
                menu.HideMessage();
                ShowAlter(ErpSend.Msg, "上传结果:");
                RunOnUiThread(() =>
                {
                    txt_sarch.RequestFocus();
                });
            }).Start();
        }
        /// <summary>
        /// Handles both kinds of scan: text that ReadQRCode.ReadGoods accepts is a goods code to
        /// record, and anything else is treated as a plan number to download.
        /// </summary>
        public void Search(string as_scan)
        {
            Tools.HideKeyboard(this);
            string ls_sarch = "";
            ls_sarch = as_scan.Trim();
            if (string.IsNullOrEmpty(ls_sarch))
            {
                return;
            }
            Log.Write("领料测试", "步骤1", "aaa");
            // A store must be chosen before any scan, because the store code is needed for both
            // recording and downloading.
            if (sp_store.SelectedItem?.ToString() == "请选择")
            {
                MP3Sound(false);
                ShowAlter("请选择仓库", "提示：");
                txt_sarch.RequestFocus();
                return;
            }
            as_store = SqliteHelper.ExecuteScalar("select sto_code from store where sto_name=@name", "@name=" + sp_store.SelectedItem?.ToString());
            Log.Write("领料测试", "步骤2", "aaa");

            Hashtable ls_table = new Hashtable();
            if (ReadQRCode.ReadGoods(ls_sarch, out ls_table))
            {
                // ReadGoods can return true and still set ErrStr; that case is rejected with the
                // reader's message.
                if (ReadQRCode.ErrStr != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    });
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(ReadQRCode.ErrStr, "提示：");
                    return;
                }
                Log.Write("领料测试", "步骤3", "aaa");
                string ls_id = ls_table["id"]?.ToString();
                string ls_code = ls_table["code"]?.ToString();
                string ls_num = ls_table["num"]?.ToString();
                string ls_seq = ls_table["seq"]?.ToString();
                string ls_specnum = ls_table["specnum"]?.ToString();
                string ls_batchseq = ls_table["batchseq"]?.ToString();
                string ls_validdate = ls_table["validdate"]?.ToString();
                // Maps the scanned goods code to its detail line in the current plan; a code
                // without a line is rejected, and its name is shown when goodsno knows it.
                string ls_detailid = SqliteHelper.ExecuteScalar("select detailid from getpackplandetail where billno=@billno and goo_code=@code", "@billno=" + billno, "@code=" + ls_code);
                if (string.IsNullOrEmpty(ls_detailid))
                {
                    string ls_gooname = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", "@code=" + ls_code);
                    if (string.IsNullOrEmpty(ls_gooname))
                    {
                        ls_gooname = "[未找到]";
                    }
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    });
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(string.Format("扫描的二维码不在当前的领料明细内,扫描的产品为:\n{0}", ls_gooname), "提示：");
                    return;
                }
                Log.Write("领料测试", "步骤4", "aaa");
                if (!IsGetGooos(ls_code))
                {
                    txt_sarch.RequestFocus();
                    return;
                }
                Log.Write("领料测试", "步骤5", "aaa");
                new Thread(() =>
                {
                    menu.ShowMessage("正在处理,请稍后...");
                    // Batch-priority check: it runs only on a first pass (ishint false) and only
                    // when plan data from the server is held in memory.
                    if (!ishint && originalTable != null && originalTable.Rows.Count > 0)
                    {
                        DataTable pickTable = new DataTable();
                        // Single quotes are doubled for the DataTable.Select filter, so a code O'B
                        // is matched as 'O''B'.
                        var originalRows = originalTable.Select("goo_code='" + (ls_code ?? "").Replace("'", "''") + "'");
                        if (originalRows != null && originalRows.Length > 0 && originalRows[0]["batchall"] != null && !(originalRows[0]["batchall"] is DBNull))
                        {
                            // batchall holds a byte array that Gybyte converts into a batch table;
                            // its first row is treated as the batch to pick first.
                            byte[] bytes = (byte[])originalRows[0]["batchall"];
                            var batchTable = Gybyte.GyImByteToDataTable(bytes);
                            if (batchTable != null && batchTable.Rows.Count > 0)
                            {
                                var prestocknumstr = gydatatable.of_GetData(batchTable, 0, "stocknum", "");
                                var prebatchseq = gydatatable.of_GetData(batchTable, 0, "batchseq", "");
                                var prevaliddate = gydatatable.of_GetData(batchTable, 0, "validdate", "");
                                var prelocation = gydatatable.of_GetData(batchTable, 0, "location", "");
                                StringBuilder stringBuilder = new StringBuilder();
                                // Lists every batch with a 1-based sequence number, location,
                                // batch, validity as yyyyMMdd and stock.
                                foreach (DataRow batchTable_row in batchTable.Rows)
                                {
                                    stringBuilder.AppendFormat("\r\n" +
                                        "序号:{0},库位:{1},批次:{2},\r\n" +
                                        "有效期:{3},库存:{4}", (batchTable.Rows.IndexOf(batchTable_row) + 1),
                                        gydatatable.of_GetData(batchTable_row, "location", ""),
                                        gydatatable.of_GetData(batchTable_row, "batchseq", ""),
                                        GyConvert.of_ToDatetime(gydatatable.of_GetData(batchTable_row, "validdate", "")).ToString("yyyyMMdd"),
                                        GyConvert.of_ToDecimal(gydatatable.of_GetData(batchTable_row, "stocknum", "")).ToString("0.##"));
                                }
                                // A scanned batch that differs from the first listed batch
                                // triggers the prompt; continuing sets ishint and runs Search
                                // again with the same text, and cancelling only shows a toast.
                                if (ls_batchseq.Trim() != prebatchseq.Trim())
                                {
                                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                    builder.SetTitle("领料优先提示:");
                                    builder.SetMessage("系统提示应先领取:" + stringBuilder.ToString() + "\r\n" +
                                        "是否继续领用当前扫描的产品？");
                                    builder.SetNegativeButton("继续领用", new EventHandler<DialogClickEventArgs>((a, b) =>
                                    {
                                        ishint = true;
                                        Search(ls_sarch);
                                    }));
                                    builder.SetNeutralButton("取消领用", new EventHandler<DialogClickEventArgs>((a, b) =>
                                    {
                                    UIToast("已取消领用");
                                    }));
                                    UIBuilderShow(builder);
                                    menu.HideMessage();
                                    return;
                                }
                            }
                        }
                    }
                    // Reset before recording, so the next scan is checked for batch priority
                    // again.
                    ishint = false;
                    Log.Write("领料测试", "步骤6", "aaa");
                    if (!BillUpdate.AddGetPackPlanDetail(this.billno, ls_detailid, ls_num, ls_code, ls_id, ls_seq,"P",as_store,ls_table, out string ls_error))
                    {
                        MP3Sound(false);
                        // When recording fails and BillUpdate left a pending pick ID, the user can
                        // open the tail entry for the matching list row through ManualOutOne.
                        if (!string.IsNullOrEmpty(BillUpdate.GetGetPackPlanDetailID))
                        {
                            int index = -1;
                            foreach (DataRow adt_main_row in adt_main.Rows)
                            {
                                if(adt_main_row["goo_code"]?.ToString()== ls_code)
                                {
                                    index = adt_main.Rows.IndexOf(adt_main_row);
                                    break;
                                }
                            }
                            // If no list row has the code, the code falls through to the plain
                            // error alert and the plan reload.
                            if (index != -1) {
                                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                builder.SetTitle("提示：");
                                builder.SetMessage(ls_error);
                                builder.SetNegativeButton("确定", new EventHandler<DialogClickEventArgs>((a, b) =>
                                {
                                    ManualOutOne(index);
                                }));
                                builder.SetNeutralButton("取消", new EventHandler<DialogClickEventArgs>((a, b) =>
                                {
                                    txt_sarch.RequestFocus();
                                }));
                                builder.SetCancelable(false);
                                UIBuilderShow(builder);
                                menu.HideMessage();
                                return;
                            }
                        }
                        ShowAlter(ls_error, "提示：");
                        Search(billno);
                        txt_sarch.RequestFocus();
                        menu.HideMessage();
                        return;
                    }
                    Log.Write("领料测试", "步骤7", "aaa");
                    // Compares the unuploaded total with the remaining need; for example, with
                    // need 60, reaching 60 uploads, while 48 just refreshes and waits for the next
                    // scan.
                    decimal pda_num = SqliteHelper.ExecuteScalarNum(@"select SUM(num) from pdagetpackplandetail where detailid=@detailid and (isup='N' or isup is null)", "@detailid=" + ls_detailid);
                    if (pda_num < 0) { pda_num = 0; }
                    var maindt = SqliteHelper.ExecuteDataTable(@"select plangetnum,factgetnum,
                                goodsno.goo_code,goodsno.goo_no,goodsno.goo_name
                                from getpackplandetail LEFT OUTER JOIN goodsno 
                                on getpackplandetail.goo_code=goodsno.goo_code 
                                where billno=@billno and detailid=@detailid", "@billno=" + billno, "@detailid=" + ls_detailid);
                    string ls_plangetnum = gydatatable.of_GetData(maindt, 0, "plangetnum", "");
                    string ls_factgetnum = gydatatable.of_GetData(maindt, 0, "factgetnum", "");
                    string ls_goo_code = gydatatable.of_GetData(maindt, 0, "goo_code", "");
                    string ls_gooname = gydatatable.of_GetData(maindt, 0, "goo_name", "");
                    decimal.TryParse(ls_plangetnum, out decimal ldec_plangetnum);
                    decimal.TryParse(ls_factgetnum, out decimal ldec_factgetnum);
                    decimal ldec_quanty_need = ldec_plangetnum - ldec_factgetnum;
                    if (ldec_quanty_need <= pda_num)
                    {
                        SendGoods(ls_goo_code);
                        menu.HideMessage();
                        return;
                    }
                    Log.Write("领料测试", "步骤8", "aaa");
                    Thread.Sleep(50); ;
                    MP3Sound(true);
                    menu.HideMessage();
                    RunOnUiThread(() =>
                    {
                        txt_checkgooname.Text = string.Format("上一个结果:{0}", ls_gooname);
                        decimal totalqty;
                        totalqty = 0;
                        decimal.TryParse(txt_totalpda.Text, out totalqty);
                        // Adds the scanned quantity to the shown PDA total at once; GetData then
                        // recomputes it from the database.
                        txt_totalpda.Text = (totalqty + decimal.Parse(ls_num)).ToString("0.###");
                        GetData();
                        txt_sarch.Focusable = true;
                        txt_sarch.RequestFocus();
                    });
                    Log.Write("领料测试", "步骤9", "aaa");
                }).Start();
                return;
            }
            // Plan-number format gate: text containing & = : ; + , or a space, or shorter than 3
            // or longer than 20 characters, is refused; "AB" fails and "P12345" passes.
            if (ls_sarch.IndexOf("&") != -1
                || ls_sarch.IndexOf("=") != -1
                || ls_sarch.IndexOf(":") != -1
                || ls_sarch.IndexOf(";") != -1
                || ls_sarch.IndexOf("+") != -1
                || ls_sarch.IndexOf(",") != -1
                || ls_sarch.IndexOf(" ") != -1
                || ls_sarch.Length < 3
                || ls_sarch.Length > 20)
            {
                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                //中止访问
                Tools.HideKeyboard(this);
                MP3Sound(false);
                ShowAlter("扫描的二维码格式不正确,未被识别为有效的包材领料计划单号,请重新扫描", "提示：");
                txt_sarch.RequestFocus();
                return;
            }
            new Thread(() =>
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage("正在获取包材领料计划信息,请稍后...");
                DataTable ldt_detail = new DataTable();
                //获取明细信息
                string ls_detailret = ERPGet.GetPlanDetail(ls_sarch, sp_store.SelectedItem?.ToString(), out ldt_detail);
                menu.HideMessage();
                if (ls_detailret != "OK")
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("提示");
                    builder.SetMessage(ls_detailret);
                    builder.SetNegativeButton("确定", new EventHandler<DialogClickEventArgs>((_o, _e) =>
                    {
                        txt_sarch.RequestFocus();
                    }));
                    UIBuilderShow(builder);
                    txt_sarch.RequestFocus();
                    return;
                }
                if (ldt_detail == null || ldt_detail.Rows.Count == 0)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("提示");
                    builder.SetMessage("没有查询到相关记录,该单可能已出仓.");
                    builder.SetNegativeButton("确定", new EventHandler<DialogClickEventArgs>((_o, _e) =>
                    {
                        txt_sarch.RequestFocus();
                    }));
                    UIBuilderShow(builder);
                    txt_sarch.RequestFocus();
                    return;
                }
                // Compares the downloaded plan's billno with the plan stored locally; only a
                // different plan wipes the pick records, so re-scanning the same plan keeps
                // unuploaded picks.
                var get_packplan_main_docno = gydatatable.of_GetData(ldt_detail, 0, "billno", "");
                var sqliteconfirmbillnostr = SqliteHelper.ExecuteScalar(@"select billno from getpackplandetail limit 1");
                if (get_packplan_main_docno!=sqliteconfirmbillnostr)
                {
                    SqliteHelper.ExecuteNonQuery(@"delete from pdagetpackplandetail");
                }
                // Plan tables are cleared, then all downloaded rows are inserted through one
                // SqliteDbca and committed together at the end.
                SqliteHelper.ExecuteNonQuery(@"delete from getpackplanmain");
                SqliteHelper.ExecuteNonQuery(@"delete from getpackplandetail");
                menu.ShowMessage(string.Format("正在保存{0}...", "包材领料计划主表"));
                menu.ShowMessage(string.Format("正在保存{0}...", "包材领料计划明细表"));
                SqliteDbca dbca = new SqliteDbca();
                foreach (DataRow row in ldt_detail.Rows)
                {
                    Sqlite_create_sql com = new Sqlite_create_sql(dbca, "getpackplandetail");
                    com.of_AddCol("billno", row["billno"]);
                    com.of_AddCol("detailid", row["detailid"]);
                    com.of_AddCol("goo_code", row["goo_code"]);
                    com.of_AddCol("plangetnum", row["plangetnum"]);
                    com.of_AddCol("factgetnum", row["factgetnum"]);
                    com.of_AddCol("mainplanno", row["mainplanno"]);
                    com.of_AddCol("batchseq", row["batchseq"]);
                    com.of_AddCol("validdate", row["validdate"]);
                    com.of_AddCol("location", row["location"]);
                    com.of_AddCol("stocknum", row["stocknum"]);
                    com.of_AddCol("isbarcode", row["isbarcode"]);
                    com.of_execute();
                }
                dbca.CommitAndClose();
                menu.HideMessage();
                // billno and originalTable change only after the insert succeeds, and on the UI
                // thread, before GetData reloads the list.
                RunOnUiThread(() =>
                {
                    MP3Sound(true);
                    billno = ls_sarch;
                    originalTable = ldt_detail;
                    menu.Title = string.Format("计划单号:{0}", billno);
                    GetData();
                    txt_sarch.RequestFocus();
                });
            }).Start();
        }

        /// <summary>
        /// Enforces picking one goods at a time: unuploaded pick rows of this plan are grouped by
        /// code, more than one code is refused, none is allowed, and a single code allows only that
        /// same goods (compared trimmed).
        /// </summary>
        private bool IsGetGooos(string goocode)
        {
            string sql = @"select code from pdagetpackplandetail where billno=@billno and (isup='N' or isup is null) group by code";
            DataTable dt = SqliteHelper.ExecuteDataTable(sql, "@billno=" + billno);
            if (!string.IsNullOrEmpty(SqliteHelper.SqlErr))
            {
                ShowAlter("查询是否能领当前品种出错:" + SqliteHelper.SqlErr, "提示：");
                txt_sarch.RequestFocus();
                return false;
            }
            if (dt.Rows.Count > 1)
            {
                ShowAlter("当前有多个未领完的品种,必须先领完一个,才能领下一个品种", "出现错误");
                txt_sarch.RequestFocus();
                return false;
            }
            if (dt.Rows.Count == 0)
            {
                return true;
            }
            foreach (DataRow row in dt.Rows)
            {
                string as_code = gydatatable.of_GetData(row, "code", "");
                if (goocode.Trim() != as_code.Trim())
                {
                    // For a different goods, the unfinished one's number and name are shown; for
                    // example, with A unfinished, scanning B is refused with A's details.
                    DataTable goodsnotable1 = SqliteHelper.ExecuteDataTable("select goo_name,goo_no from goodsno where goo_code=@goo_code", "@goo_code=" + as_code);
                    var goo_no = gydatatable.of_GetData(goodsnotable1, 0, "goo_no", "").Trim();
                    var goo_name = gydatatable.of_GetData(goodsnotable1, 0, "goo_name", "").Trim();
                    ShowAlter(string.Format("有未领完的品种:\r\n【{0}{1}】\r\n必须先领完一个,才能领下一个品种", goo_no, goo_name), "出现错误");
                    txt_sarch.RequestFocus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Registers a shortage for the single unfinished goods by rewriting its recorded quantity;
        /// it needs exactly one unuploaded code in this plan.
        /// </summary>
        private void Btn_lack_Click(object sender, EventArgs e)
        {
            string sql = @"select code from pdagetpackplandetail where billno=@billno and (isup='N' or isup is null) group by code";
            DataTable dt = SqliteHelper.ExecuteDataTable(sql, "@billno=" + billno);
            if (!string.IsNullOrEmpty(SqliteHelper.SqlErr))
            {
                ShowAlter("查询缺数登记品种出错:" + SqliteHelper.SqlErr, "提示：");
                return;
            }
            if (dt.Rows.Count > 1)
            {
                ShowAlter("当前有多个未领完的品种,必须先领完一个,才能进行缺数登记", "出现错误");
                return;
            }
            if (dt.Rows.Count == 0)
            {
                ShowAlter("没有未领完的品种,不能进行缺数登记,请先扫描至少一个品种再进行缺货登记", "出现错误");
                return;
            }
            string ls_goo_code = gydatatable.of_GetData(dt, 0, "code", "");
            string goo_no = SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code=@code", "@code=" + ls_goo_code);
            string goo_name = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", "@code=" + ls_goo_code);
            // The id and seq of the unuploaded row identify the record to change; noticenum on
            // that record is taken as the quantity per piece.
            string ls_id = SqliteHelper.ExecuteScalar("select id from pdagetpackplandetail where billno=@billno and code=@code and (isup='N' or isup is null)", "@billno=" + billno, "@code=" + ls_goo_code);
            string ls_seq = SqliteHelper.ExecuteScalar("select seq from pdagetpackplandetail where billno=@billno and code=@code and (isup='N' or isup is null)", "@billno=" + billno, "@code=" + ls_goo_code);
            sql = @"select noticenum from pdagetpackplandetail where billno=@billno and id=@id and seq=@seq";
            int li_nums = SqliteHelper.ExecuteScalarNum(sql, "@billno=" + billno, "@id=" + ls_id, "@seq=" + ls_seq);
            // Without a positive per-piece quantity nothing can be subtracted, so the user must
            // scan the product normally first.
            if (li_nums <= 0)
            {
                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
                txt_sarch.RequestFocus();
                MP3Sound(false);
                ShowAlter(string.Format("未找到当前品种的已录数量,不能进行缺数记录,请先正常扫描该产品再进行缺货记录,扫描的产品为:\r\n{0}", goo_name), "提示：");
                return;
            }
            DialogTwoEdit dialog = new DialogTwoEdit(this);
            dialog.Text1 = "数量";
            dialog.Text2 = "备注";
            dialog.editText1.InputType = Android.Text.InputTypes.ClassNumber;
            // The quantity field accepts digits only, at most 4 of them.
            dialog.editText1.SetFilters(new IInputFilter[] {
               new InputFilterLengthFilter(4)
            });
            dialog.Title = string.Format("{0}\r\n请填缺货数量(每件{1})：", goo_no, li_nums);
            dialog.Submit_Click += (_o, _e) =>
            {
                var lstrlackbillno = dialog.editText1.Text;
                var lstrmemo = dialog.editText2.Text;
                Tools.HideKeyboard(this);
                if (string.IsNullOrEmpty(lstrlackbillno))
                {
                    ShowAlter("数量不能为空,请重新操作", "提示：");
                    return;
                }
                // A memo is required, up to 50 characters.
                if (string.IsNullOrEmpty(lstrmemo))
                {
                    ShowAlter("备注不能为空,请重新操作", "提示：");
                    return;
                }
                if (lstrmemo.Length > 50)
                {
                    ShowAlter("备注过长,请重新操作", "提示：");
                    return;
                }
                int li_num;
                if (!int.TryParse(lstrlackbillno, out li_num))
                {
                    ShowAlter("数量错误,请重新操作", "提示：");
                    return;
                }
                // The shortage must be from 1 to one less than the per-piece quantity; with 24 per
                // piece, 24 and 25 are refused.
                if (li_num <= 0)
                {
                    ShowAlter("数量不能小于0,请重新操作", "提示：");
                    return;
                }
                if (li_num == li_nums)
                {
                    ShowAlter("数量不能等于一件的数量,请重新操作", "提示：");
                    return;
                }
                if (li_num > li_nums)
                {
                    ShowAlter("数量不能大于一件的数量,请重新操作", "提示：");
                    return;
                }
                // The stored quantity becomes the per-piece quantity minus the shortage; for
                // example, 24 per piece with 5 missing stores 19.
                li_num = li_nums - li_num;
                Sqlite_create_sql com = new Sqlite_create_sql("pdagetpackplandetail");
                com.of_AddCol("num", li_num);
                com.of_AddCol("memo", lstrmemo.Trim());
                // Updates num and memo on the row matched by billno, id and seq; a positive count
                // means success and the list is reloaded.
                int li_res = com.of_execute("billno=@billno and id=@id and seq=@seq", "@billno=" + billno, "@id=" + ls_id, "@seq=" + ls_seq);
                if (li_res > 0)
                {
                    MP3Sound(true);
                    GetData();
                    ShowAlter("修改成功", "提示：");
                    return;
                }
                txt_sarch.RequestFocus();
                ShowAlter("修改失败 " + com.SqlErr, "提示：");
            };
            dialog.Show();
        }

        /// <summary>
        /// Stores only a fixed name, which OnCreate shows in a toast on recreation.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Back returns to MainActivity without passing billno or billtype, unlike the title-bar
        /// back.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);

        }
        /// <summary>
        /// Consumes Back on key-down and returns true, so for that event OnKeyDown's Back branch is
        /// not reached through the base dispatch.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
        /// <summary>
        /// Text watcher that starts a search when the text ends in a newline, for scanners that
        /// type a newline rather than sending Enter.
        /// </summary>
        private class MyEditorActionListener : Java.Lang.Object, ITextWatcher
        {
            GetPackPlanDetailActivity a;
            public MyEditorActionListener(GetPackPlanDetailActivity a) : base()
            {
                this.a = a;
            }
            public void AfterTextChanged(IEditable s)
            {
            }

            public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
            {
            }

            public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
            {
                // Short text is ignored; this also covers the empty text produced when the box is
                // cleared after a search.
                if (s.Length() < 2)
                {
                    return;
                }
                if (s.CharAt(s.Length() - 1) == '\n')
                {
                    // The text still includes the trailing newline, which Search removes with
                    // Trim.
                    a.Search(s.ToString());
                    a.txt_sarch.Text = "";
                }
            }
        }
    }
}
